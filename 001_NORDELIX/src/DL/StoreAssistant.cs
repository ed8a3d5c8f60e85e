/*
 * Carries state across a sequence of file loads that begins with a FirstFile and ends with a
 * LastFile. PrepareLoading runs for each file: it resets what the options ask for and opens the
 * parameter inserts once per sequence. PrepareMeasData builds or refreshes the measurement
 * build-and-store assistant, and FinishLoading closes everything on the last file. The state flags
 * remember what was opened, so later files and the closing step act on it.
 */
using NORDELIX.DL.IOUtils;
using NORDELIX.DL.MeasData;

namespace NORDELIX.DL
{
    public class StoreAssistant
    {
        public Logger Logger;
        public LoadOptions Options;
        public Storages Storages;
        public BuildAndStoreAssistant MeasData;

        LoadFileState state;

        public StoreAssistant(Logger logger)
        {
            Logger = logger;
            Storages = null;
            MeasData = null;
            state = LoadFileState.None;
        }

        public void PrepareLoading(LoadOptions options, Storages storages)
        {
            Options = options;
            Storages = storages;
            try
            {
                if (options.FirstFile)
                    Logger.Control.PrepareCancelableProcess();

                if (options.ResetParams)
                {
                    Logger.Device?.ResetDeviceParameters();
                    if (Storages != null)
                    {
                        Storages?.Data.ResetParameters();
                        Storages?.Evaluation.Reset();
                    }
                }

                // The inserts are opened only on the first file, or when none is open yet. For
                // example, in three files with Parameters set, only the first call opens them and
                // the next two skip this step.
                if (Storages != null && options.Parameters != 0)
                    if ((state & LoadFileState.Parameters) == 0 || options.FirstFile)
                    {
                        Storages.Data.PrepareInsertParameters(options.ResetParams);
                        Storages.Evaluation.PrepareInsert(options.ResetParams);
                        state |= LoadFileState.Parameters;
                    }

                if (options.ResetData && storages != null)
                    storages.Data.ResetMeasData();

                // Dropping the assistant on a first file makes PrepareMeasData build a new one
                // instead of adding to the old one.
                if (options.MeasData != 0)
                    if (options.FirstFile)
                        MeasData = null;
            }
            catch { }
        }

        /// <summary>
        /// A new assistant is built when there is none, or on a first file; later files keep it and
        /// only refresh its build infos, so their data go into the same assistant. The MeasData
        /// flag follows whether an assistant exists.
        /// </summary>
        public void PrepareMeasData()
        {
            if (Logger.Device == null)
                MeasData = null;
            else
                if (MeasData == null || Options.FirstFile)
                MeasData = Logger.Device.CreateMeasDataBuildAndStoreAssistant(Storages?.Data, Options.ResetData);
            else
                MeasData.BuildInfos = Logger.Device.CreateMeasDataBuildInfos();
            if (MeasData == null)
                state &= ~LoadFileState.MeasData;
            else
                state |= LoadFileState.MeasData;
        }

        /// <summary>
        /// Nothing happens before the last file. On it, the inserts are closed only if this
        /// sequence opened them, the measurement assistant is finished and dropped, and the state
        /// is cleared for the next sequence.
        /// </summary>
        public void FinishLoading(LoadOptions options)
        {
            if (options.LastFile)
            {
                if (Storages != null && (state & LoadFileState.Parameters) > 0)
                {
                    Storages.Data.Logbook.FinishInsert();
                    Storages.Data.TestPhases.FinishInsert();
                    Storages.Evaluation.FinishInsert();
                }
                MeasData?.Finish();
                MeasData = null;
                state = LoadFileState.None;
            }
        }
    }
}
