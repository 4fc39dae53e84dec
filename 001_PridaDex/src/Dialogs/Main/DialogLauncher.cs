/*
 * Decides how a caught exception is shown and reported. It optionally takes a screenshot, builds
 * log entries, and picks the first active exception filter whose class name matches, falling back
 * to a default one. It then either sends at once or shows a message box, the simple dialog or the
 * advanced dialog, and finally applies terminate or restart. Sending always goes through RunSend,
 * which runs SendHandler inline or on a new STA thread. The static sendThread and threadExceptData
 * describe only the latest send, and _simple and _advanced hold the latest dialog instances.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using PridaDex.Dialogs.Main.MessageBox;
using PridaDex.Dialogs.Main.MsStyle;
using PridaDex.Log;
using PridaDex.Dialogs.Main.NorteRen;
using PridaDex.Debugging;
using System.Windows;

namespace PridaDex.Dialogs.Main
{
    public static class DialogLauncher
    {
        /// <summary>
        /// Only the most recently started send thread is kept; a later threaded RunSend overwrites
        /// the reference, so WaitThreadsToFinish joins just that one.
        /// </summary>
        static Thread sendThread = null;
        /// <summary>
        /// Set by RunSend before RunOnSeparatedThread runs, because that method reads this field
        /// rather than taking a parameter.
        /// </summary>
        static ExceptionData threadExceptData;
        #region Dialogs

        // Advanced
        public static NorteRen.NorteRenDialog _advanced;
        
        // Simple
        public static MsStyle.MSDialog _simple;
#endregion
        #region Sending
        /// <summary>
        /// The non-short-circuit | evaluates both operands; web requests always go threaded, and
        /// otherwise the sndSendInSeparatedThread flag decides (IsWeb false with the flag set gives
        /// true).
        /// </summary>
        private static bool RunOnSeparatedThread()
        {
            return threadExceptData.InData.IsWeb |
                ((threadExceptData.InData.Options.CommonSendOptions & (CommonSendOptions.sndSendInSeparatedThread)) != 0);
        }

        public static void WaitThreadsToFinish()
        {
            if (sendThread != null) { sendThread.Join(); }
        }

        /// <summary>
        /// The data must be stored first so RunOnSeparatedThread sees this call's options; the
        /// worker thread is STA because WinForms dialogs and clipboard calls need a single-threaded
        /// apartment.
        /// </summary>
        public static void RunSend(ExceptionData exceptData)
        {
            threadExceptData = exceptData;

            if (RunOnSeparatedThread()) {
                sendThread = new Thread(new ThreadStart(() => EntireSends(exceptData)));
                sendThread.SetApartmentState(ApartmentState.STA);
                sendThread.Start();
            } else {
                EntireSends(exceptData);
            }
        }

        private static void EntireSends(ExceptionData exceptData)
        {
            SendHandler SendH = new SendHandler(exceptData);
            SendH.SendMessage();
        }

        /// <summary>
        /// Returns true whenever duplicate filtering (loNoDuplicateErrors) is off, and false when
        /// it is on but no BugID exists; otherwise true only if the BugID lookup in the log's
        /// number column lands on the last entry, e.g. Count 5 and found at 4 gives true, found at
        /// 2 gives false.
        /// </summary>
        public static bool CanSendAndSave(ExceptionData exceptData)
        {
            if ((exceptData.InData.Options.LogOptions & LogOptions . loNoDuplicateErrors) == 0) return true;

            //* If the exception has no BugID, no check has to be done
            if (exceptData.InData.BugID == null || exceptData.InData.BugID.Length == 0) return false;
                    
            LogFile Log = exceptData.InData.Log;
            string[] LogColumns = new string[] { RunTimeResource.number};
            int lastFound = Log.FindItem(LogColumns, new string[] { exceptData.InData.BugID });
            return (lastFound == (exceptData.InData.Log.Count - 1));
        }

        public static void DisplayExceptionDialog(ExceptionData exceptData)
        {
            NorteRenOptions options = exceptData.InData.Options;
            Exception error = exceptData.InData.Error;
            ExceptionHandler.Profile(RunTimeResource.SCREENSHOT, false);
            // The screenshot is taken before any dialog is created, so none of these dialogs
            // appears in the capture; sndUseOnlyActiveWindow narrows it to the current window.
            if ((options.CommonSendOptions & CommonSendOptions.sndSendScreenshot) != 0)
            {
                if ((options.CommonSendOptions & CommonSendOptions.sndUseOnlyActiveWindow) != 0)
                {
                    Screenshot.CreateCurrentWindowScreenShot();
                }
                else
                {
                    Screenshot.CreateFullScreenShot();
                }
            }

            LogBuilder.GenerateLogEnties(ref exceptData);

            ExceptionHandler.Profile(RunTimeResource.EF, false);
            string ExceptionClassName = error.GetType().FullName;
            EurekaExceptionFilter exceptionFilter = null;
            // Filters apply only when ActivateHandle is set; matching is exact on the full type
            // name, so a filter for System.IO.IOException does not catch
            // System.IO.FileNotFoundException, and the first active match wins.
            if (exceptData.InData.Options.ActivateHandle)
            {
                foreach (EurekaExceptionFilter ef in options.ExceptionFilters)
                {
                    if (!ef.Active) continue;

                    if (ef.ExceptionClassName == ExceptionClassName)
                    {
                        exceptionFilter = ef;
                        break;
                    }
                }
            }

            // Without a matching filter a default one is built with fdtUnchanged, so the global
            // ExceptionDialogType decides the dialog below.
            if (exceptionFilter == null)
            {
                exceptionFilter = new EurekaExceptionFilter();
                exceptionFilter.DialogType = FilterDialogType.fdtUnchanged;
                exceptionFilter.Active = true;
                exceptionFilter.ExceptionClassName = error.GetType().FullName;
                exceptionFilter.ExceptionMessage = string.Empty;
                exceptionFilter.HandlerType = FilterHandlerType.fhtNorteRen;
            }
            else if (!string.IsNullOrEmpty(exceptionFilter.ExceptionMessage))
            {
                // A non-empty filter message replaces the error text shown in every dialog that
                // follows.
                exceptData.InData.ErrorMessage = exceptionFilter.ExceptionMessage;
            }

            // Web requests, or a notify handler returning false, skip every dialog: the report is
            // sent directly and restart handling follows, which itself returns at once for web.
            if (exceptData.InData.IsWeb || !ExceptionHandler.CallExceptionActionNotifyEvent(EurekaActionType.atShowingExceptionInfo))
            {
                RunSend(exceptData);
                ManageFilterRestart(exceptData, exceptionFilter);
                return;
            }

            // Only fdtUnchanged is mapped from the global setting; a value with no case here
            // leaves fdtUnchanged, which the switch below does not handle.
            if (exceptionFilter.DialogType == FilterDialogType.fdtUnchanged)
            {
                switch (options.ExceptionDialogType)
                {
                    case ExceptionDialogType.edtNone:
                        exceptionFilter.DialogType = FilterDialogType.fdtNone;
                        break;

                    case ExceptionDialogType.edtMessageBox:
                        exceptionFilter.DialogType = FilterDialogType.fdtMessageBox;
                        break;
                    case ExceptionDialogType.edtMSClassic:
                        exceptionFilter.DialogType = FilterDialogType.fdtMSClassic;
                        break;
                    case ExceptionDialogType.edtNorteRen:
                        exceptionFilter.DialogType = FilterDialogType.fdtNorteRen;
                        break;
                }
            }

            ExceptionHandler.Profile(RunTimeResource.SED, false);
            switch (exceptionFilter.DialogType)
            {
                case FilterDialogType.fdtNone:
                    ExceptionHandler.Profile(RunTimeResource.ND, false);
                    RunSend(exceptData);
                    ExceptionHandler.Profile(string.Empty, true);
                    break;

                case FilterDialogType.fdtMessageBox:
                    ExceptionHandler.Profile(RunTimeResource.MESSAGEBOX, false);
                    exceptData.CheckData.ShowExceptionDialog = true;
                    ExceptionHandler.Profile(string.Empty, true);
                    System.Windows.Forms.MessageBoxButtons messageBoxButtons= MessageBoxButtons.OK;
                    System.Windows.Forms.MessageBoxIcon messageBoxIcon= MessageBoxIcon.Hand;
                    // The box is modal, so RunSend starts only after the user dismisses it.
                    System.Windows.Forms.MessageBox.Show(
                              exceptData.InData.ErrorMessage, 
                              RunTimeResource.AEO,
                              messageBoxButtons, 
                              messageBoxIcon
                              );
                    RunSend(exceptData);
                    break;

                case FilterDialogType.fdtMSClassic:
                    ExceptionHandler.Profile(RunTimeResource.SD, false);
                    exceptData.CheckData.ShowExceptionDialog = true;
                    createSimpleDialog(exceptData);
                    ExceptionHandler.Profile(string.Empty, true);
                    // Retry on the simple dialog opens the advanced dialog forced into detailed
                    // mode; the previous flags are put back after it closes.
                    if (_simple.ShowDialog() == DialogResult.Retry)
                    {
                        NorteRenOptions opts = exceptData.InData.Options;

                        ExceptionDialogOptions prevOptions = opts.ExceptionDialogOptions;
                        opts.ExceptionDialogOptions |= ExceptionDialogOptions.edoShowInDetailedMode;

                        createAdvancedDialog(exceptData);
                        _advanced.ShowDialog();

                        opts.ExceptionDialogOptions = prevOptions;
                    }
                    break;

                case FilterDialogType.fdtNorteRen:
                    ExceptionHandler.Profile(RunTimeResource.AD, false);
                    exceptData.CheckData.ShowExceptionDialog = true;
                    createAdvancedDialog(exceptData);
                    ExceptionHandler.Profile(string.Empty, true);
                    _advanced.ShowDialog();
                    break;
            }
            ManageFilterRestart(exceptData, exceptionFilter);
        }
        
        /// <summary>
        /// A choice already in OutData (e.g. from a Restart button) wins over the filter's
        /// ActionType, and the filter applies only when OutData is still tbNone; e.g. tbNone with
        /// fatRestart becomes tbRestart, and then, unless the atTerminating notify returns false,
        /// Application.Restart runs.
        /// </summary>
        private static void ManageFilterRestart(ExceptionData exceptData, EurekaExceptionFilter filter)
        {
            if (exceptData.InData.IsWeb) return;
            FilterActionType filterActionType = filter.ActionType;
            if (exceptData.OutData.TerminateOrRestart == TerminateBtnOperation.tbNone)
            {
                switch (filterActionType)
                {
                    case FilterActionType.fatRestart:
                        exceptData.OutData.TerminateOrRestart = TerminateBtnOperation.tbRestart;
                        break;

                    case FilterActionType.fatTerminate:
                        exceptData.OutData.TerminateOrRestart = TerminateBtnOperation.tbTerminate;
                        break;
                }
            }

            if (exceptData.OutData.TerminateOrRestart == TerminateBtnOperation.tbNone) return;

            if (!ExceptionHandler.CallExceptionActionNotifyEvent(EurekaActionType.atTerminating)) return;
            if (exceptData.OutData.TerminateOrRestart == TerminateBtnOperation.tbTerminate)
            {
                System.Windows.Forms.Application.Exit();
            }
            else
            {
                System.Windows.Forms.Application.Restart();
            }
        }

        /// <summary>
        /// A fresh dialog is built on each call so it reflects the current exceptData and options;
        /// the same applies to createSimpleDialog.
        /// </summary>
        private static void createAdvancedDialog(ExceptionData exceptData)
        {
            if (_advanced != null) _advanced = null;
            _advanced = new NorteRenDialog(exceptData);
        }
        
        private static void createSimpleDialog(ExceptionData exceptData)
        {
            if (_simple != null) _simple = null;
            _simple = new MSDialog(exceptData);
        }
        #endregion
    }
}
