/*
 * Runs the base upload validation with the API's maximum upload size and ZipUtility.Zip, then
 * reports problems through an optional message box service. ValidateAndShowErrors warns about
 * oversized files and returns null when no file is supported. ShowErrorIfSomeFileWereOmmited reads
 * the same _tooBig and _unsupported lists, so it only reflects a validation that has already run.
 */
using System.Collections.Generic;
using System.Linq;
using Fiberizer.Common;
using FiberizerShared;
using FiberizerWeb.Utils;

namespace FiberizerWeb.Tasks
{
    public class UploadFilesValidator : UploadValidator
    {
        public UploadFilesValidator(List<IFileInfo> files) : base(files, FiberizerApiSettings.MaxUploadedFileSizeBytes, ZipUtility.Zip)
        {
        }

        public List<UploadFileModel> ValidateAndShowErrors(IMessageBoxService messageBoxService)
        {
            var list = DoValidate();

            // The size warning does not stop the upload, so the supported files are still
            // returned.
            if (_tooBig.Count > 0)
            {
                ShowError(messageBoxService, string.Format(Languages.Strings.IDS_Sorry_it_is_not_allowed_to_upload_files_bigger_than_X_MB, FiberizerApiSettings.MaxUploadedFileSizeMb), Languages.Strings.IDS_Upload_files);
            }
            if (_supported.Count == 0)
            {
                ShowError(messageBoxService, Languages.Strings.IDS_Error_FileIsNotSupported, Languages.Strings.IDS_Upload_files);
                return null;
            }
            return list;
        }

        public List<UploadFileModel> ValidateSilent()
        {
            return DoValidate();
        }
        
        public void ShowErrorIfSomeFileWereOmmited(IMessageBoxService messageBoxService)
        {
            if (_tooBig.Count > 0 || _unsupported.Count > 0)
            {
                ShowError(messageBoxService, Languages.Strings.IDS_Some_files_were_omitted_because_they_are_not_supported,
                    Languages.Strings.IDS_Upload_files);
            }
        }

        static void ShowError(IMessageBoxService messageBoxService, string error, string header)
        {
            // A null service suppresses the message.
            messageBoxService?.ShowError(error, header);
        }

        public static UploadFileModel BufferFile(IFileInfo fileInfo)
        {
            // Uses the same ZipUtility.Zip that the constructor passes to the base.
            return BufferFile(fileInfo, ZipUtility.Zip);
        }
    }
}
