/*
 * Writes one PNG QR image for each record that has the column named by the SelectedColumn option,
 * across every table of every file, and returns a log line per image. Text mode encodes the field
 * itself, adding a suffix when the profile value r is not 5. URL mode encodes the field as a URL
 * when r is 5 and a fixed value otherwise. Images are saved with names built from the source path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using BilSimser.GeoJson;
using QRCoder;
using QRCoder.Exceptions;

public class QrFromText : IStrimWriter
{
    Manager man;
    Gen g;
    QrType type;

    public QrFromText(Manager man, QrType type)
    {
        this.man = man;
        g = new Gen();
        this.type = type;
    }

    public bool SupportManyTablesInOneFile
    {
        get
        {
            // Every image is its own file, so this writer never combines tables or saves
            // everything in one file.
            return false;
        }
    }

    public bool OkToSaveAllInOneFile(DStrim data)
    {
        return false;
    }

    public string Save(DStrim data, List<IStrimFilter> filters,WriterOptions wo)
    {
        int totalProcessed = 0;
        string selectedColumn = man.O<string>("SelectedColumn");

        // A blank column name stops the save before any image is written.
        Assertions.IsNotNullOrWhiteSpace(selectedColumn, "Please select column for Text data source");

        StringBuilder sb = new StringBuilder();
        foreach (FileStrim f in data.files)
        {
            foreach (TblStrim t in f.tables)
            {
                foreach (StrimRecord r in t)
                {
                    // Records without the column are skipped and not counted, so the numbers in
                    // text-mode names run over used records only.
                    if (r.body.ContainsKey(selectedColumn))
                    {
                        totalProcessed++;
                        if (type == QrType.Text)
                        {
                            // The record's number keeps each picture's name apart.
                            SaveTextQr(sb, r.body[selectedColumn],f.path + totalProcessed);
                        } else
                        {
                            SaveUrlQr(sb, r.body[selectedColumn],f.path);
                        }
                    }
                }
            }
        }
        return sb.ToString();

    }


    public void SaveUrlQr(StringBuilder sb, string url,string orig_filename)
    {
        man.RunSafe(() =>
        {
            string payload = C.jalvoro;
            // The name is the full source path with the cleaned URL, a tag and .png appended, so
            // two records with the same URL get the same name.
            string newFilename = Path.GetFullPath(orig_filename) + g.CleanFileName(url) + g.tagNoDashShort + ".png";            
            var sectionType = man.Profile.r;
            if (sectionType == 5)
            {
                payload = url;
            }

            String urlForQrcode = new PayloadGenerator.Url(payload).ToString();
            QRCoder.QRCodeGenerator qrGenerator = new QRCoder.QRCodeGenerator();
            // Error correction level Q lets a reader recover about a quarter of damaged codewords;
            // GetGraphic(20) draws each module as 20 by 20 pixels.
            QRCoder.QRCode qrCode = new QRCoder.QRCode(qrGenerator.CreateQrCode(urlForQrcode, QRCoder.QRCodeGenerator.ECCLevel.Q));
            System.Drawing.Bitmap qrCodeImage = qrCode.GetGraphic(20);

            qrCodeImage.Save(newFilename, ImageFormat.Png);

            sb.Append("\r\n" + newFilename + " created.");

        });
    }


    public void SaveTextQr(StringBuilder sb, string payload,string orig_filename)
    {
        man.RunSafe(() =>
        {
            string newFilename = Path.GetFullPath(orig_filename) + g.tagNoDashShort + ".png";
            var sectionType = man.Profile.r;
            if (sectionType != 5)
            {
                payload = payload + Manager.Tiko25 + C.cw;
            }

            // The check counts characters after any suffix has been added; a longer payload gets a
            // log line and no image.
            if (payload.Length > 1660)
            {
                sb.Append("\r\n" + orig_filename + " exceeed maximum size for QR codes (1660 bytes).");
                return;
            }

            QRCoder.QRCodeGenerator qrGenerator = new QRCoder.QRCodeGenerator();
            QRCoder.QRCode qrCode = new QRCoder.QRCode(qrGenerator.CreateQrCode(payload, QRCoder.QRCodeGenerator.ECCLevel.Q));
            System.Drawing.Bitmap qrCodeImage = qrCode.GetGraphic(20);

            qrCodeImage.Save(newFilename, ImageFormat.Png);

            sb.Append("\r\n" + newFilename + " created.");
        });
    }
}
