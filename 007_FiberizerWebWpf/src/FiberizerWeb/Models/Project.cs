/*
 * Plain data holder: a Guid id, a name, and three unvalidated, independent boolean flags.
 */
using System;

namespace FiberizerWeb.ViewModels.Dialogs
{
  public class Project
  {
    public Guid Id { get; set; }
    public string Name { get; set; }

    public bool IsInitial { get; set; }
    public bool IsNoname { get; set; }

    public bool IsLocal { get; set; }
  }
}
