/*
 * Wraps System.IO calls for saving, loading, deleting and copying files; most report exceptions as
 * violations on a Result instead of throwing. ComputeHashBasedFileLocation derives a nested folder
 * path from a hash of a file id, and IsFileReady tests whether a file can be opened exclusively.
 * The methods share no state and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrineLia.Common.Enum;
using BrineLia.Common.ExtendedResult;

namespace BrineLia.Common.Helper
{
  public static class FileStorageHelper
  {
    /// <summary>
    /// path and fileName are joined by plain concatenation, so path must end with a separator, e.g.
    /// "C:\data\" + "a.bin".
    /// </summary>
    public static IResult Save(string fileName, byte[] data, string path)
    {
      var result = new Result();

      if (String.IsNullOrEmpty(fileName))
      {
        result.AddViolation("fileName parameter cannot be empty", true);
        return result;
      }

      // Null data is a silent success and writes nothing.
      if (data == null)
      {
        return result;
      }

      string savedFileName = path + fileName;

      try
      {
        // An existing file is overwritten.
        File.WriteAllBytes(savedFileName, data);
      }
      catch (Exception exc)
      {
        result.AddViolation(exc, true);
        return result;
      }



      return result;
    }

    public static IResult Save(string filePath, byte[] data)
    {
      var result = new Result();


      if (String.IsNullOrEmpty(filePath))
      {
        result.AddViolation("filePath parameter cannot be empty", true);
        return result;
      }

      if (data == null)
      {
        return result;
      }

      try
      {
        File.WriteAllBytes(filePath, data);
      }
      catch (Exception exc)
      {
        result.AddViolation(exc, true);
        return result;
      }

      return result;
    }

    public static IDataResult<byte[]> Load(string filePath)
    {
      IDataResult<byte[]> result = new DataResult<byte[]>();

      // A missing file gives a success with null Data, so callers tell absence by the null.
      if (!File.Exists(filePath))
      {
        return result;
      }

      try
      {
        result.Data = File.ReadAllBytes(filePath);
      }
      catch (Exception exc)
      {
        result.AddViolation(exc, true);
        return result;
      }

      return result;
    }

    public static IResult Delete(string filePath)
    {
      var result = new Result();

      if (String.IsNullOrEmpty(filePath))
      {
        result.AddViolation("filePath parameter cannot be empty", true);
        return result;
      }

      try
      {
        // File.Delete does not throw for a missing file, so that case succeeds.
        File.Delete(filePath);
      }
      catch (Exception exc)
      {
        result.AddViolation(exc, true);
      }

      return result;
    }

    /// <summary>
    /// Copies files and, recursively, subfolders, overwriting existing files; exceptions are not
    /// caught here and the result is always empty.
    /// </summary>
    public static IResult DirectoryCopy(string sourceDirName, string destDirName)
    {
      IResult result = new Result();

      DirectoryInfo dir = new DirectoryInfo(sourceDirName);
      DirectoryInfo[] dirs = dir.GetDirectories();

      if (!Directory.Exists(destDirName))
      {
        Directory.CreateDirectory(destDirName);
      }

      foreach (FileInfo file in dir.GetFiles())
      {
        string temppath = Path.Combine(destDirName, file.Name);
        file.CopyTo(temppath, true);
      }

      foreach (DirectoryInfo subdir in dirs)
      {
        string temppath = Path.Combine(destDirName, subdir.Name);
        DirectoryCopy(subdir.FullName, temppath);
      }

      return result;
    }

    /// <summary>
    /// Splits the hash string of fileId into two-character pieces and nests the first
    /// directoryStructureDepth of them under baseDirectory. E.g. a hash beginning "a1b2c3d4" with
    /// depth 4 and base "D:\files" gives "D:\files\a1\b2\c3\d4\".
    /// </summary>
    public static string ComputeHashBasedFileLocation(string fileId, string baseDirectory = "", int directoryStructureDepth = 4, HashFunction hashFunction = HashFunction.Md5)
    {
      var fileHash = HashHelper.ComputeHash(hashFunction, fileId);

      // Grouping indexes by x / 2 pairs characters 0-1, 2-3 and so on; an odd-length hash leaves a
      // one-character last piece.
      var hashDirectories = Enumerable.Range(0, fileHash.Length)
          .GroupBy(x => x / 2)
          .Select(x =>
              new string(x.Select(y => fileHash[y])
                  .ToArray()))
          .ToList();

      // An empty baseDirectory makes the path start with a backslash.
      var fileLocation = baseDirectory + "\\";
      for (int i = 0; i < directoryStructureDepth; i++)
      {
        fileLocation = fileLocation + hashDirectories[i] + "\\";
      }

      return fileLocation;
    }

    public static bool IsFileReady(String filename)
    {
      // If the file can be opened for exclusive access it means that the file
      // is no longer locked by another process.
      try
      {
        // FileShare.None fails while another handle is open; an empty file also counts as not
        // ready, and any exception gives false.
        using (FileStream inputStream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.None))
        {
          if (inputStream.Length > 0)
          {
            return true;
          }
          else
          {
            return false;
          }
        }
      }
      catch (Exception)
      {
        return false;
      }
    }

    public static IResult UpdateDirectory(string sourceDirName, string destDirName)
    {
      IResult result = new Result();

      // Identical strings skip the copy; paths are not normalised, so different spellings of one
      // folder still copy.
      if (sourceDirName == destDirName)
      {
        return result;
      }

      try
      {
        DirectoryInfo dir = new DirectoryInfo(sourceDirName);
        foreach (FileInfo file in dir.GetFiles())
        {
          FileInfo destFile = new FileInfo(Path.Combine(destDirName, file.Name));
          if (destFile.Exists)
          {
            // A file is copied only when missing at the destination or newer than the copy there;
            // subfolders are not visited.
            if (file.LastWriteTime > destFile.LastWriteTime)
            {
              file.CopyTo(destFile.FullName, true);
            }
          }
          else
          {
            file.CopyTo(destFile.FullName, true);
          }
        }
      }
      catch (Exception exc)
      {
        result.AddViolation(exc, true);
        return result;
      }

      return result;
    }

    public static IResult CleanUpDirectory(string dirName)
    {
      IResult result = new Result();

      try
      {
        // Deletes top-level files only, leaving subfolders and the folder itself; the first
        // failing delete stops the rest and is reported as a violation.
        Array.ForEach(Directory.GetFiles(dirName), File.Delete);
      }
      catch (Exception exc)
      {
        result.AddViolation(exc, true);
        return result;
      }

      return result;
    }
  }
}
