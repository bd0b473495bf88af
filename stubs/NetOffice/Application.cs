// Stand-in for NetOffice.PowerPointApi (NetOffice and PowerPoint are not to be had here): only the members
// that ImportPptx calls. It opens a deck with the Open XML SDK, and has LibreOffice turn any other file
// (a 97-2003 .ppt) into .pptx first, as PowerPoint reads such a file.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace NetOffice.PowerPointApi
{
    /// <summary>The PowerPoint application: hands out its Presentations.</summary>
    public class Application
    {
        public Presentations Presentations { get; } = new Presentations();
    }

    /// <summary>Opens decks; a file that can't be read throws COMException, as PowerPoint does.</summary>
    public class Presentations
    {
        public Presentation Open(string fileName, int readOnly, int untitled, int withWindow)
        {
            return Load(fileName);
        }

        public Presentation OpenOld(string fileName, int readOnly, int untitled, int withWindow)
        {
            return Load(fileName);
        }

        public Presentation Open2007(string fileName, int readOnly, int untitled, int withWindow, int openAndRepair = 0)
        {
            return Load(fileName);
        }

        private static Presentation Load(string fileName)
        {
            if (!File.Exists(fileName))
            {
                throw new COMException("File not found: " + fileName);
            }
            byte[] content = File.ReadAllBytes(fileName);
            try
            {
                return new Presentation(content);
            }
            catch (Exception)
            {
                // not an OOXML deck: LibreOffice converts it
            }
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var info = new ProcessStartInfo("soffice", $"--headless --convert-to pptx --outdir \"{dir}\" \"{Path.GetFullPath(fileName)}\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                using (var process = Process.Start(info))
                {
                    process.StandardOutput.ReadToEnd();
                    process.StandardError.ReadToEnd();
                    process.WaitForExit();
                }
                string converted = Path.Combine(dir, Path.GetFileNameWithoutExtension(fileName) + ".pptx");
                if (File.Exists(converted))
                {
                    return new Presentation(File.ReadAllBytes(converted));
                }
            }
            catch (Exception ex)
            {
                throw new COMException("PowerPoint can't open " + fileName + ": " + ex.Message);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
            throw new COMException("PowerPoint can't open " + fileName);
        }
    }
}
