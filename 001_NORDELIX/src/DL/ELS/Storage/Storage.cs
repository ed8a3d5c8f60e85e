namespace NORDELIX.DL.ELS.Storage
{
}
