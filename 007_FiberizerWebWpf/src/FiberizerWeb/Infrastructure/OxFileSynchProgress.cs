/*
 * Reports the progress of a counted job: each IncDone adds to the count and passes the integer
 * percentage and the time since construction to the callback.
 */
using System;
using System.Diagnostics;

namespace FiberizerWeb.Infrastructure
{
  public class OxFileSynchProgress
  {
    private readonly int _total;
    private int _done;
    private readonly Stopwatch _stopWatch;
    private readonly Action<int,TimeSpan> _tellAboutProgress;

    public OxFileSynchProgress(int total, Action<int,TimeSpan> tellAboutProgress)
    {
      _total = total;
      _tellAboutProgress = tellAboutProgress;
      _stopWatch = new Stopwatch();
      _stopWatch.Start();
    }

    public void IncDone(int doneDelta = 1)
    {
      _done += doneDelta;
      // Integer division truncates, so 3 done of 8 reports 300 / 8 = 37.
      _tellAboutProgress(_done * 100 / _total, _stopWatch.Elapsed);
    }
  }
}
