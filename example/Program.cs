/*
 * Runs one complete session against a recorder from the command line. It initializes the library,
 * opens a connection handle and connects with the given host, port, user and password, then prints
 * the site information. It chooses the image format from the output file's extension and fetches
 * camera 0's live image in two calls, one for the size and one for the data, then writes the image
 * to disk. Finally it disconnects, closes the handle and frees the library. Report prints each
 * call's result text and returns the result so it can be checked inline.
 */
using System;
using System.IO;
using static EvlaVex.ValvoniaDvrAPI;

namespace EvlaVex.Example
{
    /// <summary>
    /// Connects to a recorder, prints its site information and saves camera 0's live image.
    /// Usage: Example HOST PORT USER PASSWORD IMAGEFILE (a .bmp file gets a bitmap, any other a JPEG).
    /// </summary>
    public static class Program
    {
        static DVRResult Report(string call, DVRResult result)
        {
            // The result is returned unchanged, so a call can be wrapped in Report and still be
            // compared against DVRResult.OK.
            Console.WriteLine("{0}: {1}", call, DVRResultToString(result));
            return result;
        }

        public static int Main(string[] args)
        {
            // Both the argument count and a parsable port are required; a bad port gets the same
            // usage message and exit code 2 as a wrong count.
            if (args.Length != 5 || !int.TryParse(args[1], out int port))
            {
                Console.Error.WriteLine("Usage: Example HOST PORT USER PASSWORD IMAGEFILE");
                return 2;
            }
            if (!DVRInitLibrary(false))
            {
                Console.Error.WriteLine("DVRInitLibrary failed");
                return 1;
            }
            int handle = DVROpenConnection();
            DVRResult result = Report("DVRConnectSite", DVRConnectSite(handle, args[0], port, args[2], args[3], 5000));
            if (result == DVRResult.OK)
            {
                var site = new DVRSiteInfo();
                if (Report("DVRGetSiteInfo", DVRGetSiteInfo(handle, ref site)) == DVRResult.OK)
                {
                    Console.WriteLine("Host {0}, port {1}, {2} cameras, {3}, up to {4} frames a second, time zone bias {5} minutes",
                        site.szHost, site.nPort, site.nCameraCount, site.bIsPal != 0 ? "PAL" : "NTSC", site.wMaxFrame, site.TimeZoneInfo.Bias);
                }
                // The comparison ignores case, so "IMG.BMP" also selects bitmap output; any other
                // extension, or none, selects JPEG.
                bool bitmap = Path.GetExtension(args[4]).Equals(".bmp", StringComparison.OrdinalIgnoreCase);
                Report("DVRSetImageFormat", DVRSetImageFormat(handle, bitmap ? DVRImgFmtBITMAP : DVRImgFmtJPEG));
                int size = 0;
                // This call passes a null buffer only to learn the image size through size, and
                // its result is not checked.
                DVRGetLiveImage(handle, 0, null, out size);
                var image = new byte[size];
                result = Report("DVRGetLiveImage", DVRGetLiveImage(handle, 0, image, out size));
                if (result == DVRResult.OK)
                {
                    File.WriteAllBytes(args[4], image);
                    Console.WriteLine("Saved camera 0's image, {0} bytes, to {1}", size, args[4]);
                }
                // Disconnecting happens only after a successful connect, while closing the handle
                // and freeing the library happen either way.
                Report("DVRDisconnectSite", DVRDisconnectSite(handle));
            }
            Report("DVRCloseConnection", DVRCloseConnection(handle));
            DVRFreeLibrary();
            // result last holds the connect result or, after a successful connect, the live-image
            // result, so a failed DVRGetSiteInfo or DVRSetImageFormat does not change the exit
            // code.
            return result == DVRResult.OK ? 0 : 1;
        }
    }
}
