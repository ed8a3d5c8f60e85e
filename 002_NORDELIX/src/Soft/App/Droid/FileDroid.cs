/*
 * File wrappers that, after the base close has finished, ask the Android media scanner to index
 * the file so it appears in the media store. Any scanner error is ignored, so closing never fails
 * because of it.
 */
using System.IO;
using Android.Content;
using Android.Media;
using NORDELIX;
using NORDELIX.DL.IOUtils;
using Application = Android.App.Application;

namespace NORDELIX.Soft.App.Droid
{
    /// <summary>
    /// File that registers itself with the media scanner when it is closed.
    /// </summary>
    internal class FileDroid : NORDELIX.DL.IOUtils.File
    {
        public override void Close()
        {
            base.Close();
            try
            {
                MediaScannerConnection.ScanFile(Application.Context, new string[] { FullName }, null, null);
            }
            catch
            {
            }
        }

    }

    internal class PdfFileDroid : PdfFile
    {
        public PdfFileDroid(string path) : base(path) { }

        public override void Close()
        {
            base.Close();
            try
            {
                MediaScannerConnection.ScanFile(Application.Context, new string[] { Path }, null, null);
            }
            catch
            {
            }
        }

    }

}
