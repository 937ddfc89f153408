/*
 * Renders a DICOM file to a bitmap and saves it under outFolder with the source name and a .jpg
 * extension. The image is watermarked unless the profile's r equals 5, and the saved path is
 * reported through the manager.
 */
namespace DalreRa
{
    // Process DICOM Images
    using System.Diagnostics;
    using System.IO;
    using Dicom.Imaging;

    internal class Dcm : IBinWriter
    {
        private Manager man;
        private BaseFileOps bp;
        private Gen g;

        public Dcm(Manager m)
        {
            this.man = m;
            bp = new BaseFileOps(m);
            g = new Gen();
        }

        public void ProcessFile(string f, string outFolder)
        {
            string name = Path.GetFileNameWithoutExtension(f);
            var j = new Dicom.Imaging.DicomImage(f).RenderImage().AsClonedBitmap();
            if (man.Profile.r != 5)
            {
                bp.WaterMark(j);
            }
            string to = outFolder + "\\" + name + ".jpg";
            // If "scan.jpg" exists, the image goes to "scan" + g.tag + ".jpg", and that name is
            // used without a further check.
            if (File.Exists(to))
            {
                to = outFolder + "\\" + name + g.tag + ".jpg";
            }
            j.Save(to);
            man.AppendResult("\r\n Saved:" + to);
        }

        public void SelectedFile(string f)
        {
        }
    }
}
