using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using System;
using System.Text;
using UnityEngine;

/// <summary>
/// Zips and unzips folders with SharpZipLib.
/// </summary>
public class TFPackager
{
	// Create an archive of the given folder's files at outPathname
	public static void CreateSample(string outPathname, string password, string folderName)
	{
		//Directory does not exist
		if (!Directory.Exists(Application.dataPath+"/Workshop"))
		{
			Debug.Log("Creating Workshop fodler in packager");
			Directory.CreateDirectory(Application.dataPath+"/Workshop");
		}
		
		if (!Directory.Exists(Application.dataPath+"/Workshop/Uploads"))
		{
			Directory.CreateDirectory(Application.dataPath+"/Workshop/Uploads");
		}

        // UTF-8 entry names let non-ASCII file names survive the round trip. ExtractZipFile sets
        // the same code page.
        ZipStrings.CodePage = Encoding.UTF8.CodePage;
		
		// File.Create overwrites any existing archive at this path.
		FileStream fsOut = File.Create(outPathname);
		
		ZipOutputStream zipStream = new ZipOutputStream(fsOut);
		zipStream.SetLevel(3); //0-9, 9 being the highest compression
		zipStream.Password = password;  // optional. Null is the same as not setting. Required if using AES.
		
		// Strips the folder prefix and one separator from each path. Example: "C:/W/Up" (7 chars)
		// gives 8, so "C:/W/Up/a.txt" becomes "a.txt".
		int folderOffset = folderName.Length + (folderName.EndsWith("\\") || folderName.EndsWith("/") ? 0 : 1);
		
		CompressFolder(folderName, zipStream, folderOffset);
		
		// Set before Close, so closing also releases the file handle.
		zipStream.IsStreamOwner = true;
		                      // Makes the Close also Close the underlying stream
		zipStream.Close();

	}

    public static void ExtractZipFile(string archiveFilenameIn, string password, string outFolder)
    {
        ZipFile zf = null;

        ZipStrings.CodePage = Encoding.UTF8.CodePage;

        try
        {
            // This stream is closed through zf in the finally block.
            FileStream fs = File.OpenRead(archiveFilenameIn);
            zf = new ZipFile(fs);

            if (!String.IsNullOrEmpty(password))
            {
                zf.Password = password;     // AES encrypted entries are handled automatically
            }

            foreach (ZipEntry zipEntry in zf)
            {
                if (!zipEntry.IsFile)
                {
                    continue;           // Ignore directories
                }
                String entryFileName = zipEntry.Name;

                String fullZipToPath = Path.Combine(outFolder, entryFileName);
                // A rooted entry name or ".." segments can resolve outside outFolder. Such entries
                // are skipped.
                if (!IsInsideFolder(outFolder, fullZipToPath))
                {
                    continue;           // Ignore entries that resolve outside outFolder
                }

                byte[] buffer = new byte[4096];     // 4K is optimum
                Stream zipStream = zf.GetInputStream(zipEntry);

                string directoryName = Path.GetDirectoryName(fullZipToPath);
                if (directoryName.Length > 0)
                    Directory.CreateDirectory(directoryName);

                // Unzip file in buffered chunks. This is just as fast as unpacking to a buffer the full size
                // of the file, but does not waste memory.
                // The "using" will close the stream even if an exception occurs.
                using (FileStream streamWriter = File.Create(fullZipToPath))
                {
                    StreamUtils.Copy(zipStream, streamWriter, buffer);
                }
            }
        }
        finally
        {
            if (zf != null)
            {
                zf.IsStreamOwner = true; // Makes close also shut the underlying stream
                zf.Close(); // Ensure we release resources
            }
        }
    }

    private static bool IsInsideFolder(string folder, string path)
    {
        // The trailing separator stops a sibling like "/a/out2/x" from passing as inside
        // "/a/out/".
        string basePath = Path.GetFullPath(String.IsNullOrEmpty(folder) ? "." : folder);
        if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            basePath += Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(path);
        return fullPath.StartsWith(basePath, StringComparison.Ordinal);
    }

    private static void CompressFolder(string path, ZipOutputStream zipStream, int folderOffset)
    {
        // Only files directly in path are added; subfolders are not walked.
        string[] files = Directory.GetFiles(path);

        foreach (string filename in files)
        {

            FileInfo fi = new FileInfo(filename);

			string entryName = filename.Substring(folderOffset); // Makes the name in zip based on the folder
			entryName = ZipEntry.CleanName(entryName); // Removes drive from name and fixes slash direction
			
			
			// Files whose name contains "WorkshopPreview" are left out of the archive.
			if (!entryName.Contains("WorkshopPreview"))
			{
	            ZipEntry newEntry = new ZipEntry(entryName);
	            newEntry.DateTime = fi.LastWriteTime; // Note the zip format stores 2 second granularity
	            
	            // Setting the Size keeps the zip readable by older extractors without Zip64 support.
	            newEntry.Size = fi.Length;
	
	            zipStream.PutNextEntry(newEntry);
	
	            // Zip the file in buffered chunks
	            // the "using" will close the stream even if an exception occurs
	            byte[] buffer = new byte[4096];
	            using (FileStream streamReader = File.OpenRead(filename))
	            {
	                StreamUtils.Copy(streamReader, zipStream, buffer);
	            }
	            zipStream.CloseEntry();
			}
        }
    }
}
