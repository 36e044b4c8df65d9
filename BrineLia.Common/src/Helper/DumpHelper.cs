/*
 * Writes diagnostic copies of byte or text data to timestamped files, but only while
 * DumpingEnabled is set; otherwise both overloads return an empty result without touching disk.
 * The switch and DefaultDumpPath are static, so one setting applies to every caller in the
 * process.
 */
using System;
using System.IO;
using BrineLia.Common.ExtendedResult;

namespace BrineLia.Common.Helper
{
  public static class DumpHelper
  {
    private static bool dumpingEnabled = false;
    private static string defaultDumpPath;

    public static bool DumpingEnabled
    {
      get { return dumpingEnabled; }
      set { dumpingEnabled = value; }
    }

    public static string DefaultDumpPath
    {
      get { return defaultDumpPath; }
      set { defaultDumpPath = value; }
    }

    public static IResult DumpData(byte[] dataToDump, string extension, string fileName, string dumpPath = null)
    {
      IResult result = new Result();

      if (!dumpingEnabled)
      {
        return result;
      }

      var path = String.Empty;

      // An explicit dumpPath wins, then DefaultDumpPath; with neither, the bare file name resolves
      // against the current directory.
      if (String.IsNullOrWhiteSpace(dumpPath))
      {
        path = string.IsNullOrEmpty(defaultDumpPath) ? "" : defaultDumpPath + "\\";
      }
      else
      {
        path = dumpPath + "\\";
      }



      // Names follow "fileName-yyyyMMdd-HHmmss.fff.extension", so dumps written in different
      // milliseconds do not collide.
      string fileSavingTime = DateTime.Now.ToString("yyyyMMdd-HHmmss.fff");
      // Write errors are not caught and reach the caller.
      File.WriteAllBytes(String.Format("{0}{1}-{2}.{3}", path, fileName, fileSavingTime, extension), dataToDump);

      return result;
    }

    public static IResult DumpData(string dataToDump, string extension, string fileName, string dumpPath = null)
    {
      IResult result = new Result();

      if (!dumpingEnabled)
      {
        return result;
      }


      var path = String.Empty;

      if (String.IsNullOrWhiteSpace(dumpPath))
      {
        path = string.IsNullOrEmpty(defaultDumpPath) ? "" : defaultDumpPath + "\\";
      }
      else
      {
        path = dumpPath + "\\";
      }

      string fileSavingTime = DateTime.Now.ToString("yyyyMMdd-HHmmss.fff");
      File.WriteAllText(String.Format("{0}{1}-{2}.{3}", path, fileName, fileSavingTime, extension), dataToDump);

      return result;
    }
  }
}
