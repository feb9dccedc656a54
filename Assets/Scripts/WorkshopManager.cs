/*
 * Downloads a user's subscribed Steam Workshop items and publishes new ones through the
 * ManagedSteam cloud events that Start wires up. For downloads, CheckSubscriptions enumerates
 * subscriptions, then ProcessDownloads requests details for one item at a time. It waits on
 * bReadyForNextWorkshopFile, which HandleFileDetails, CheckForDownload and HandleFileUnsubscribed
 * set to let it move on. Uploading builds a package, writes and shares it and a preview image,
 * publishes them, and reports the outcome through the WorkshopUIManager passed to UploadFile. The
 * bUploading flag blocks overlapping uploads until a result handler or the 15-second timeout
 * clears it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

using ManagedSteam;
using ManagedSteam.SteamTypes;
using ManagedSteam.CallbackStructures;
using Rewired;

public class WorkshopManager : MonoBehaviour
{
	/// <summary>
	/// Assigned in Start, so it is null until this component has started.
	/// </summary>
	public static WorkshopManager instance;
	private Steam steamSDK;
	private List<ulong> _workshopSubscriptionIds;

	public Renderer _subscribed, _unsubscribed;

    /// <summary>
    /// Set by UploadFile and read by the share, publish and timeout handlers to show upload
    /// messages.
    /// </summary>
    private WorkshopUIManager callback;

	void Start()
	{
        instance = this;
		// steamSDK is only assigned here, so CheckSubscriptions and UploadFile fail if called
		// before Start has run.
		steamSDK = Steam.Instance;
		steamSDK.Cloud.CloudDownloadUGCResult					+= HandlePublishedFileDownloaded;
		steamSDK.Cloud.CloudUnsubscribePublishedFileResult		+= HandleFileUnsubscribed;
		steamSDK.Cloud.CloudEnumerateUserSubscribedFilesResult	+= HandleEnumerateFileDetails;
		steamSDK.Cloud.CloudPublishFileResult					+= Cloud_CloudPublishFileResult;
		steamSDK.Cloud.CloudFileShareResult						+= Cloud_CloudFileShareResult;
		steamSDK.Cloud.CloudGetPublishedFileDetailsResult		+= HandleFileDetails;
		steamSDK.Cloud.CloudSubscribePublishedFileResult		+= HandleFileSubscribed;
	}

#region STEAMWORKS CALLBACKS
	private bool _bUploading = false;

	// Cloud callbacks
	void Cloud_CloudFileShareResult(CloudFileShareResult value, bool ioFailure) 
	{
		// Only failure is reported here; a successful share leaves bUploading set until the
		// publish result or the timeout arrives.
		if (value.Result != Result.OK) {
			bUploading = false;
			callback.ExternalDisplayMessage("Error Uploading File", value.Result.ToString(), 4f);
		}
    }

	void Cloud_CloudPublishFileResult(CloudPublishFileResult value, bool ioFailure) 
	{
		Debug.Log("Publish Result: " + value.Result);
		Debug.Log("Published File ID: " + value.PublishedFileId.AsUInt64);
		// Any publish result ends the upload, whether it succeeded or not.
		bUploading = false;
		if (value.Result == Result.OK) {
			callback.ExternalDisplayMessage(2170, 2201, 4f);
		} else {
			callback.ExternalDisplayMessage("Error Uploading File", value.Result.ToString(), 4f);
		}
	}
#endregion


	// This method requests all subscribed files from the workshop and shows a prompt.
	public void CheckSubscriptions() 
	{
		steamSDK.Cloud.EnumerateUserSubscribedFiles(0);
		GamePrompter.DisplayPrompt(GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 2040),
		                           GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 2680), true, false, 8f);
	}

	// This method gets called after the player has unsubscribed from a file.
	private void HandleFileUnsubscribed(CloudUnsubscribePublishedFileResult value, bool ioFailure) {
		Debug.Log("Unsubscribed from file");
        bReadyForNextWorkshopFile = true;
	}

	private void HandleFileDetails(CloudGetPublishedFileDetailsResult args, bool ioFailure) 
	{
		Debug.Log("Results event called for " + args.PublishedFileId);
		if (args.Result == Result.OK) {
            // Rejects titles that would resolve outside the packages folder or the owner's
            // download folder, for example a title containing "../". The loop is still released so
            // the queue moves on to the next item.
            if (!IsInsideFolder(Application.dataPath + "/Workshop/packages/", Application.dataPath + "/Workshop/packages/" + args.Title + ".tfpackage")
                || !IsInsideFolder(Application.dataPath + "/Workshop/Downloaded/" + args.SteamIDOwner + "/",
                                   Application.dataPath + "/Workshop/Downloaded/" + args.SteamIDOwner + "/" + args.Title + "/")) {
                Debug.Log("Skipping workshop file with invalid title: " + args.PublishedFileId);
                bReadyForNextWorkshopFile = true;
                return;
            }
            steamSDK.Cloud.UGCDownloadToLocation(args.File.AsUInt64, Application.dataPath + "/Workshop/packages/" + args.Title + ".tfpackage", 0u);
            StartCoroutine(CheckForDownload(args, Application.dataPath + "/Workshop/packages/" + args.Title + ".tfpackage"));
        } else {
            bReadyForNextWorkshopFile = true;
        }
	}

	// Returns true if the given path resolves to a location inside the given folder.
	private static bool IsInsideFolder(string baseFolder, string path) {
		// Trimming and re-adding one separator means "/a/packages/" becomes "/a/packages/", so a
		// sibling such as "/a/packagesX/file" does not pass the prefix test. A path like
		// "/a/packages/../evil" resolves to "/a/evil" and returns false.
		string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
		                  + Path.DirectorySeparatorChar;
		string fullPath = Path.GetFullPath(path);
		return fullPath.StartsWith(basePath, StringComparison.Ordinal);
	}

	// This coroutine checks for a file download and extracts it once it exists.
	private IEnumerator CheckForDownload(CloudGetPublishedFileDetailsResult args, string path) {
		// Cleared first so a failure from an earlier item does not abort this one.
		bDownloadFailed = false;
		// Polls every 0.25 seconds until the download appears on disk, or stops if
		// HandlePublishedFileDownloaded reports a failure.
		while (!File.Exists(path)) {
            if (bDownloadFailed) {
                bReadyForNextWorkshopFile = true;
                yield break;
            }
            yield return new WaitForSeconds(0.25f);
        }
        Debug.Log("Extracting File");
        yield return new WaitForSeconds(0.15f);
        TFPackager.ExtractZipFile(path, string.Empty, Application.dataPath + "/Workshop/Downloaded/" + args.SteamIDOwner
                                  + "/" + args.Title + "/");
        yield return new WaitForSeconds(0.15f);
        // Registers the extracted folder, named by owner and title, with the resource manager.
        ResourcesManager.AddToManager(Application.dataPath + "/Workshop/Downloaded/" + args.SteamIDOwner + "/" + args.Title);
        // Only counts items that were actually extracted; skipped or failed items are not counted.
        _processedFiles++;
        bReadyForNextWorkshopFile = true;
	}

	private void HandleFileSubscribed(CloudSubscribePublishedFileResult result, bool ioFailure) 
	{
		Debug.Log("File was subscribed to!");
		StartCoroutine(FileSubscribed());
	}

	IEnumerator FileSubscribed() {
		// Shows the subscribed indicator for two seconds, then hides it.
		_subscribed.enabled = true;
		yield return new WaitForSeconds(2f);
		_subscribed.enabled = false;
	}

	IEnumerator FileUnsubscribed() {
		_unsubscribed.enabled = true;
		yield return new WaitForSeconds(2f);
		_unsubscribed.enabled = false;
	}

    // ------------------------------------------------------- WORKSHOP PUBLISHING --------------------------

    private void HandlePublishedFileDownloaded(CloudDownloadUGCResult file, bool ioFailure)
    {
        Debug.Log("Downloaded result: " + file.Result);
        if (file.Result == Result.OK) {
            // We have a file.
            Debug.Log("Downloaded: " + file.FileName);
            TFPackager.ExtractZipFile(file.FileName, string.Empty, Application.dataPath + "/Workshop/Downloaded/" + file.Handle.AsUInt64 + "/");
        } else {
            // Signals the polling loop in CheckForDownload to give up on the current item.
            bDownloadFailed = true;
        }
    }

    private bool bDownloadFailed = false;

    private int _targetFileCount = 0;
    private int _processedFiles = 0;

    private void HandleEnumerateFileDetails(CloudEnumerateUserSubscribedFilesResult result, bool ioFailure)
    {
        // Display "Scanning Workshop"
        _targetFileCount = result.ResultsReturned;
        // The "[x]" placeholder in the localized text is replaced with the count, so five
        // subscriptions show "5".
        _processedFiles = 0;
        string message = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 2700);
        message = message.Replace("[x]", _targetFileCount.ToString());
        GamePrompter.DisplayPrompt(GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 2040), message, true, false, 30f);
        // Cleared before ProcessDownloads starts so the first item is waited on rather than
        // skipped.
        bReadyForNextWorkshopFile = false;
        StartCoroutine(ProcessDownloads(result));
        
    }

    /// <summary>
    /// Handshake between ProcessDownloads and the per-item handlers; if no handler sets it, the
    /// loop waits forever.
    /// </summary>
    private bool bReadyForNextWorkshopFile = false;

    private IEnumerator ProcessDownloads(CloudEnumerateUserSubscribedFilesResult result)
    {
        for(int i = 0; i < result.ResultsReturned; i++) {
            steamSDK.Cloud.GetPublishedFileDetails(result.PublishedFileId[i], uint.MaxValue);
            bReadyForNextWorkshopFile = false;
            // Steps are done one at a time: the next details request is not sent until the current
            // item has finished or been skipped.
            while (!bReadyForNextWorkshopFile) {
                yield return null;
            }
            string msg = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 2670);
            // Progress is one-based, so after the third of five items the message reads 3 of 5.
            msg = msg.Replace("[x]", (i + 1).ToString() + "");
            msg = msg.Replace("[y]", _targetFileCount.ToString());
            GamePrompter.DisplayPrompt(GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 2040),
                msg, true, false, 200f);
        }
        // Shown once the loop ends, including when there are no subscriptions.
        GamePrompter.DisplayPrompt(GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 2040),
                                       GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 2660), true, false, 3f);
    }

	void Awake () 
	{
	}

    private bool bUploading = false;
    // This method uploads a Legend Pack with info from a CommunityItem class.
    public void UploadFile(CommunityItem uploadItem, WorkshopUIManager callback) 
	{
		// Returns at once while an upload is pending, so a second request is dropped rather than
		// queued.
		if (bUploading)
        {
            // We're already uploading something.
            return;
        }
        bUploading = true;
        string fileName = "workshopUpload_" + uploadItem.WorkshopID + ".tfpackage";
        // Trailing slashes are removed so that appending "/WorkshopPreview.png" later yields a
        // single separator.
        string previewFile = uploadItem.communityRoot.TrimEnd('/');
        string packageFile = Application.dataPath + "/Workshop/Upload/" + fileName;
        TFPackager.CreateSample(packageFile, null, previewFile);
        this.callback = callback;
        Debug.Log("Preparing Files");
        byte[] contents = File.ReadAllBytes(packageFile);
        // The array is pinned so the garbage collector cannot move it while native code reads it
        // through the pointer. The handle is freed after Write returns.
        GCHandle handle = GCHandle.Alloc(contents, GCHandleType.Pinned); // Pin it so we can send a pointer reference to Steamworks (unmanaged C++)
        IntPtr pointer = Marshal.UnsafeAddrOfPinnedArrayElement(contents, 0);
        Debug.Log("Writing Package");
        steamSDK.Cloud.Write(fileName, pointer, contents.Length);
        handle.Free();
        Debug.Log("Sharing Package");
        // The package must be written to cloud storage before it is shared and then named in
        // PublishWorkshopFile.
        steamSDK.Cloud.Share(fileName);
        Debug.Log("Writing Preview");
        contents = File.ReadAllBytes(previewFile + "/WorkshopPreview.png");
        handle = GCHandle.Alloc(contents, GCHandleType.Pinned);
        pointer = Marshal.UnsafeAddrOfPinnedArrayElement(contents, 0);
        steamSDK.Cloud.Write("workshopPreview.png", pointer, contents.Length);
        handle.Free();
        Debug.Log("Sharing Preview");
        steamSDK.Cloud.Share("workshopPreview.png"); // picture for the character
        Debug.Log("Calling PublishFile");
        steamSDK.Cloud.PublishWorkshopFile(fileName, "workshopPreview.png", steamSDK.AppID, uploadItem.WorkshopTitle,
                                           uploadItem.WorkshopDescription, RemoteStoragePublishedFileVisibility.Public,
                                           uploadItem.StoreTags, WorkshopFileType.Community);
		// Starts the 15-second fallback in case no publish or share result arrives.
		StartCoroutine(Timeout(15f));
		Debug.Log("Waiting for response...");
    }

	IEnumerator Timeout(float duration) {
		yield return new WaitForSeconds(duration);
		// Reports a timeout only if no result handler has cleared the flag. The flag is always
		// cleared afterwards, so a new upload becomes possible.
		if (bUploading) {
			callback.ExternalDisplayMessage("Timeout",
			                                "There was a timeout while uploading your workshop character. Please try again, and check your internet connection", 4f);
		}
		bUploading = false;
	}
}
