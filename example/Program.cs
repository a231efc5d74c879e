/*
 * Plays the host program's part for one export: opens the SEG-Y file into a SegyReader, puts the
 * GROUP.NAME=value arguments into the host settings, and calls Run() on the named export.
 *
 *   Example.exe SegyToXYZ|IxritraDB|Voxel FILE.sgy [--3d] [--interactive]
 *       [--traces START END STEP] [--samples START END STEP] [GROUP.NAME=value ...]
 */
namespace Ixritra.Segy.GX.Example
{
    using System;
    using System.Globalization;
    using GeoEngine.Core.GXNet;
    using Ixritra.Segy.Core;
    using Ixritra.Segy.GX.Export;

    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            // Every failure, including a bad argument, reaches the catch below, so the process
            // prints the message and returns 1; it returns 0 only after Run finishes. A cancel
            // prints an empty line, because its exception has an empty message.
            try
            {
                if (args.Length < 2)
                {
                    throw new ArgumentException("Usage: Example.exe SegyToXYZ|IxritraDB|Voxel FILE.sgy [--3d] [--interactive] [--traces START END STEP] [--samples START END STEP] [GROUP.NAME=value ...]");
                }

                // The reader opens the file and reads its headers before any option is looked at,
                // so a missing or short file fails first. The options below then narrow its
                // defaults: the whole trace range with factor 1, and a 2D survey.
                SegyReader reader = new SegyReader(args[1]);
                // Options are applied left to right, so a later --traces, --samples or setting
                // with the same key replaces an earlier one.
                for (int i = 2; i < args.Length; i++)
                {
                    if (args[i] == "--3d")
                    {
                        reader.SurveyType = SurveyType.Survey3D;
                    }
                    else if (args[i] == "--interactive")
                    {
                        CSYS.SetInteractive(1);
                    }
                    else if (args[i] == "--traces")
                    {
                        // Each ++i takes the next argument, so the loop goes on after STEP. The
                        // trace window is 1-based and inclusive: "--traces 1 100 2" gives start 1,
                        // end 100 and factor 2.
                        reader.Traces.WindowingStart = Number(args, ++i);
                        reader.Traces.WindowingEnd = Number(args, ++i);
                        reader.Traces.DecimationFactor = Number(args, ++i);
                    }
                    else if (args[i] == "--samples")
                    {
                        // The sample window counts from 0 and includes its end: "--samples 0 499
                        // 1" covers the first 500 samples.
                        reader.Traces.Samples.WindowingStart = Number(args, ++i);
                        reader.Traces.Samples.WindowingEnd = Number(args, ++i);
                        reader.Traces.Samples.DecimationFactor = Number(args, ++i);
                    }
                    else
                    {
                        // The first '.' and the first '=' split the argument. For
                        // "EXPORT.OUT=a.b", dot is 6 and equals is 10, which gives group "EXPORT",
                        // name "OUT" and value "a.b"; the value keeps any further dots or '='.
                        int dot = args[i].IndexOf('.');
                        int equals = args[i].IndexOf('=');
                        // This rejects an argument with no dot, one that starts with a dot, one
                        // with no '=' (equals is -1), or one whose '=' comes before the first dot,
                        // such as "A=b.c".
                        if (dot <= 0 || equals < dot)
                        {
                            throw new ArgumentException("Not GROUP.NAME=value: " + args[i]);
                        }
                        CSYS.SetString(args[i].Substring(0, dot), args[i].Substring(dot + 1, equals - dot - 1), args[i].Substring(equals + 1));
                    }
                }

                // The export is built only after every option has been applied. The using block
                // disposes it even when Run throws.
                switch (args[0])
                {
                    case "SegyToXYZ":
                        using (SegyToXYZ export = new SegyToXYZ())
                        {
                            export.SegyReader = reader;
                            export.Run();
                        }
                        break;
                    case "IxritraDB":
                        using (IxritraDB export = new IxritraDB())
                        {
                            export.SegyReader = reader;
                            export.Run();
                        }
                        break;
                    case "Voxel":
                        using (Voxel export = new Voxel())
                        {
                            export.SegyReader = reader;
                            export.Run();
                        }
                        break;
                    default:
                        throw new ArgumentException("Unknown export: " + args[0]);
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }

        /// <summary>
        /// A missing START, END or STEP gives the usage error. Text that is not an integer makes
        /// int.Parse throw, and Main reports that error in the same way.
        /// </summary>
        private static int Number(string[] args, int index)
        {
            if (index >= args.Length)
            {
                throw new ArgumentException("--traces and --samples need START END STEP.");
            }
            return int.Parse(args[index], CultureInfo.InvariantCulture);
        }
    }
}
