/*
 * Turns engine progress events into short status lines for the UI. MSI messages are filtered, and
 * an 'Action h:m:s:' prefix is stripped before the package id is put in front. Package-begin
 * events become installing, uninstalling or processing text plus the package name, chosen from the
 * proposed states held by UiInstallation. MakeUserFriendly renames one package name for display.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using InstallerUI.Infrastructure.Abstract;
using InstallerUI.Installations;
using Languages;

namespace InstallerUI.Infrastructure.Helpers
{
    [Export]
    public class MessageFormater
    {
        /// <summary>
        /// Captures the text after an 'Action 12:34:56: ' prefix, e.g. 'Action 12:34:56:
        /// InstallFiles. Copying' yields 'InstallFiles. Copying'.
        /// </summary>
        private static readonly Regex CompiledRegex = new Regex(@"Action \d*:\d*:\d*: (.*)", RegexOptions.CultureInvariant | RegexOptions.Compiled);

        private readonly Bundle _bundle;

        private readonly ILogger _logger;

        private readonly UiInstallation _uiInstallation;

        [ImportingConstructor]
        public MessageFormater(Bundle bundle, ILogger logger, IUiInteractionService interactionService, IProcessRunner processRunner, UiInstallation uiInstallation)
        {
            this._bundle = bundle;
            this._logger = logger;
            this._uiInstallation = uiInstallation;
        }

        public string FormatProgressMessage(ExecuteMsiMessageEventArgs e)
        {
            // A null title means the message was filtered out, and null is then passed on to the
            // caller.
            var title = FormatProgressMessage(e.Message);
            if (!string.IsNullOrEmpty(title))
            {
                return $"{MakeUserFriendly(e.PackageId)}: {title}";
            }

            return null;
        }

        private static string FormatProgressMessage(string message)
        {
            if (string.IsNullOrEmpty(message))//нет сообщения - нет проблем
            {
                return null;
            }

            if (!message.Any(char.IsLetter))//сообщение без букв - скипаем   
            {
                return null;
            }

            if (message.StartsWith("Message type:"))//сообщение с типом - скипаем
            {
                return null;
            }

            if (message.StartsWith("Feature:"))//сообщение о фиче - скипаем
            {
                return null;
            }

            if (message.Contains("{") && message.Contains("}"))//именно сообщение с гуидом параметров - не то, что нам нужно
            {
                return null;
            }

            var m = CompiledRegex.Match(message);
            if (!m.Success)
            {
                // Messages without the Action prefix are returned as they are, untrimmed.
                return message;
            }

            return m.Groups[1].Value.Trim();
        }

        public string ExecutePackageBegin(ExecutePackageBeginEventArgs e)
        {
            // Unknown package ids are logged and yield null rather than a title.
            if (!this._bundle.ContainsKey(e.PackageId))
            {
                this._logger.LogEvent($"Unknown package {e.PackageId} !!!");
                return null;
            }

            // Present means installing and any other proposed state means uninstalling. A package
            // missing from ProposedPackageStates is shown as processing.
            var actionTitle = this._uiInstallation.ProposedPackageStates.TryGetValue(e.PackageId, out var proposedPackageState)
                ? (proposedPackageState == RequestState.Present ? Strings.IDS_Installing_short : Strings.IDS_Uninstalling_short)
                : Strings.IDS_Processing_short;

            // Falls back to the raw package id when the display name is null.
            var title = $"{actionTitle} {MakeUserFriendly(this._bundle[e.PackageId]?.DisplayName ?? e.PackageId)}...";
            return title;
        }

        public static string MakeUserFriendly(string name)
        {
            // The comparison ignores case, so 'FDP' and 'fdp' also become 'Fd+'.
            if (string.Equals(name, "Fdp", System.StringComparison.InvariantCultureIgnoreCase))
            {
                return "Fd+";
            }

            return name;
        }
    }
}
