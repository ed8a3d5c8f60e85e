namespace NORDELIX.Soft.App.Pages
{
    /// <summary>
    /// Die zweistufige Liste der SearchSteps
    /// </summary>
    enum SearchStep { Init, Datalogger, iModem, Finished }
}
