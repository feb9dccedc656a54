// Stands in for ManagedSteam (Steamworks wrapper): Steam.Cloud, the local user's Cloud files under SteamWorld.CloudFolder and Workshop (UGC) items.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ManagedSteam.CallbackStructures;
using ManagedSteam.SteamTypes;

namespace ManagedSteam {
	public sealed class SteamCloud {
		public event ResultEvent<CloudFileShareResult> CloudFileShareResult;
		public event ResultEvent<CloudPublishFileResult> CloudPublishFileResult;
		public event ResultEvent<CloudSubscribePublishedFileResult> CloudSubscribePublishedFileResult;
		public event ResultEvent<CloudUnsubscribePublishedFileResult> CloudUnsubscribePublishedFileResult;
		public event ResultEvent<CloudEnumerateUserSubscribedFilesResult> CloudEnumerateUserSubscribedFilesResult;
		public event ResultEvent<CloudGetPublishedFileDetailsResult> CloudGetPublishedFileDetailsResult;
		public event ResultEvent<CloudDownloadUGCResult> CloudDownloadUGCResult;

		static string PathOf(string fileName) { return Path.Combine(SteamWorld.CloudFolder, fileName); }

		/// <summary>
		/// Writes to a local folder and always returns true, while Steam's FileWrite returns false
		/// when the write fails, for example over quota.
		/// </summary>
		public bool Write(string fileName, IntPtr data, int dataSize) {
			byte[] bytes = new byte[dataSize];
			Marshal.Copy(data, bytes, 0, dataSize);
			Directory.CreateDirectory(SteamWorld.CloudFolder);
			File.WriteAllBytes(PathOf(fileName), bytes);
			return true;
		}

		public int Read(string fileName, IntPtr data, int dataSize) {
			if (!FileExists(fileName)) return 0;
			byte[] bytes = File.ReadAllBytes(PathOf(fileName));
			int n = Math.Min(dataSize, bytes.Length);
			Marshal.Copy(bytes, 0, data, n);
			return n;
		}

		public bool FileExists(string fileName) { return File.Exists(PathOf(fileName)); }

		public int GetFileSize(string fileName) { return FileExists(fileName) ? (int)new FileInfo(PathOf(fileName)).Length : 0; }

		public void Share(string fileName) {
			CloudFileShareResult value = new CloudFileShareResult { Result = Result.FileNotFound };
			if (FileExists(fileName)) {
				value.Result = Result.OK;
				value.File = new UGCHandle(SteamWorld.NewId());
				SteamWorld.ugcFiles[value.File.AsUInt64] = PathOf(fileName);
			}
			Steam.Post(() => { if (CloudFileShareResult != null) CloudFileShareResult(value, false); });
		}

		/// <summary>
		/// appID, visibility and type are ignored here, while Steam applies them to the published
		/// item.
		/// </summary>
		public void PublishWorkshopFile(string fileName, string previewFile, uint appID, string title, string description, RemoteStoragePublishedFileVisibility visibility, List<string> tags, WorkshopFileType type) {
			CloudPublishFileResult value = new CloudPublishFileResult { Result = Result.FileNotFound };
			if (FileExists(fileName) && (previewFile == null || FileExists(previewFile))) {
				value.Result = Result.OK;
				value.PublishedFileId = SteamWorld.Publish(SteamWorld.LocalUser, PathOf(fileName), previewFile == null ? null : PathOf(previewFile), title, description, tags);
			}
			Steam.Post(() => { if (CloudPublishFileResult != null) CloudPublishFileResult(value, false); });
		}

		public void EnumerateUserSubscribedFiles(uint startIndex) {
			List<PublishedFileId> all = SteamWorld.Subscriptions(SteamWorld.LocalUser);
			int start = (int)Math.Min(startIndex, (uint)all.Count);
			PublishedFileId[] page = all.GetRange(start, Math.Min(50, all.Count - start)).ToArray();
			CloudEnumerateUserSubscribedFilesResult value = new CloudEnumerateUserSubscribedFilesResult { Result = Result.OK, ResultsReturned = page.Length, TotalResultCount = all.Count, PublishedFileId = page };
			Steam.Post(() => { if (CloudEnumerateUserSubscribedFilesResult != null) CloudEnumerateUserSubscribedFilesResult(value, false); });
		}

		/// <summary>
		/// maxSecondsOld is ignored, while Steam uses it to allow a cached answer.
		/// </summary>
		public void GetPublishedFileDetails(PublishedFileId file, uint maxSecondsOld) {
			CloudGetPublishedFileDetailsResult value = new CloudGetPublishedFileDetailsResult { Result = Result.FileNotFound, PublishedFileId = file };
			SteamWorld.Item item;
			if (SteamWorld.items.TryGetValue(file.AsUInt64, out item)) {
				value.Result = Result.OK;
				value.SteamIDOwner = item.Owner;
				value.File = item.File;
				value.PreviewFile = item.Preview;
				value.Title = item.Title;
				value.Description = item.Description;
				value.FileName = item.FileName;
			}
			Steam.Post(() => { if (CloudGetPublishedFileDetailsResult != null) CloudGetPublishedFileDetailsResult(value, false); });
		}

		/// <summary>
		/// Copies at once and ignores priority, where Steam downloads in the background and queues
		/// by priority.
		/// </summary>
		public void UGCDownloadToLocation(ulong content, string location, uint priority) {
			CloudDownloadUGCResult value = new CloudDownloadUGCResult { Result = Result.FileNotFound, Handle = new UGCHandle(content) };
			string source;
			if (SteamWorld.ugcFiles.TryGetValue(content, out source) && File.Exists(source)) {
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(location)));
				File.Copy(source, location, true);
				value.Result = Result.OK;
				value.FileName = location;
				value.SizeInBytes = (int)new FileInfo(location).Length;
			}
			Steam.Post(() => { if (CloudDownloadUGCResult != null) CloudDownloadUGCResult(value, false); });
		}

		internal void PostSubscribed(CloudSubscribePublishedFileResult value) {
			Steam.Post(() => { if (CloudSubscribePublishedFileResult != null) CloudSubscribePublishedFileResult(value, false); });
		}
	}
}
