/*
 * Configures a save-file dialog through chained For setters, runs it, and hands the chosen file's
 * stream to a caller-supplied callback. Execute uses the synchronous action, which also receives
 * the selected filter index; ExecuteAsync uses the async function, which does not. Both return
 * without opening a file unless the dialog is confirmed. By default the stream is disposed after
 * the callback finishes, while ShouldDisposeStreamManually leaves closing it to the callback.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Fiberizer.Common;
using FiberizerWeb.Abstract;
using Microsoft.Win32;

namespace FiberizerWeb.Tasks
{
    public class SaveFileTask : ISaveFileTask, ITask
    {
        private string _defaultExt;
        private string _defaultFileName;
        /// <summary>
        /// The second argument is the dialog's FilterIndex, which counts from 1, so the first
        /// filter entry gives 1.
        /// </summary>
        private Action<Stream, int> _executeOnOutputStreamAction;
        private Func<Stream, Task> _executeOnOutputStreamAsyncFunc;
        private string _filter;
        /// <summary>
        /// Once set, this stays true for later runs of the same instance, because nothing here
        /// resets it.
        /// </summary>
        private bool _shouldDisposeStreamManually;

        public ISaveFileTask ForFilter(string filter)
        {
            _filter = filter;
            return this;
        }

        public ISaveFileTask ForDefaultExt(string defaultExt)
        {
            _defaultExt = defaultExt;
            return this;
        }

        public ISaveFileTask ForDefaultFileName(string defaultFileName)
        {
            _defaultFileName = defaultFileName;
            return this;
        }

        public ISaveFileTask ForOutputStreamExecuteAction(Action<Stream, int> action)
        {
            _executeOnOutputStreamAction = action;
            return this;
        }

        public ISaveFileTask ForOutputStreamExecuteAsyncFunction(Func<Stream, Task> asyncFunc)
        {
            _executeOnOutputStreamAsyncFunc = asyncFunc;
            return this;
        }

        public ISaveFileTask ShouldDisposeStreamManually()
        {
            _shouldDisposeStreamManually = true;
            return this;
        }

        public void Execute()
        {
            var saveFileDialog = CreateSaveFileDialog();

            var result = saveFileDialog.ShowDialog();

            // ShowDialog returns bool?, so both null and false are treated as cancelled.
            if (result != true) return;

            if (_shouldDisposeStreamManually)
            {
                var fileStream = saveFileDialog.OpenFile();
                _executeOnOutputStreamAction(fileStream, saveFileDialog.FilterIndex);
                // it is the action's job to dispose it
            }
            else
            {
                // The using block disposes the stream even if the action throws.
                using (var fileStream = saveFileDialog.OpenFile())
                {
                    _executeOnOutputStreamAction(fileStream, saveFileDialog.FilterIndex);
                }
            }
        }


        public async Task ExecuteAsync()
        {
            var saveFileDialog = CreateSaveFileDialog();

            var result = saveFileDialog.ShowDialog();

            if (result != true) return;

            if (_shouldDisposeStreamManually)
            {
                var fileStream = saveFileDialog.OpenFile();
                await _executeOnOutputStreamAsyncFunc(fileStream);
                // it is the action's job to dispose it
            }
            else
            {
                // Disposal waits until the awaited function completes, so the stream stays open
                // for all of its asynchronous work.
                using (var fileStream = saveFileDialog.OpenFile())
                {
                    await _executeOnOutputStreamAsyncFunc(fileStream);
                }
            }
        }

        private SaveFileDialog CreateSaveFileDialog()
        {
            return new SaveFileDialog
            {
                Filter = _filter,
                DefaultExt = _defaultExt,
                FileName = _defaultFileName.ToValidFileName()
            };
        }
    }
}
