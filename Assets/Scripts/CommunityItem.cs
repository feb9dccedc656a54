/*
 * Checks a folder for the files a community character skin needs. When all are present, it reads
 * the skin's encrypted manifest and its description into public fields. IsValid records whether
 * the file set was complete; the constructor does all the work.
 */
using System.Collections.Generic;
using System.IO;
using ManagedSteam;
using UnityEngine;

public class CommunityItem {
	public string communityRoot;
	public string loadingRoot;
	public bool IsValid;
	public string Error;

	public string WorkshopID;
	public string WorkshopTitle;
	public string WorkshopDescription;

	public Texture2D AtlasBack;
	public Texture2D AtlasSide;
	public Texture2D AtlasFront;
	public Texture2D CharacterSelectSprite;

	public ECharacters CharacterBase;
	public SteamTypes.SteamID SteamOwner;

	public List<string> StoreTags;

	public CommunityItem(string root, bool isUploadVerification = false) {
		communityRoot = root + "/";
		loadingRoot = root + "/";

		int filecount = 0;

		// Seven files are required, and eight when verifying for upload, which adds
		// WorkshopPreview.png. For example, an upload check missing only that preview counts 7
		// against 8 and sets IsValid false.
		int maxFileCount = 7 + (isUploadVerification ? 1 : 0);
		filecount += File.Exists(communityRoot + "Back.png") ? 1 : 0;
		filecount += File.Exists(communityRoot + "Side.png") ? 1 : 0;
		filecount += File.Exists(communityRoot + "Front.png") ? 1 : 0;
		filecount += File.Exists(communityRoot + "HUD.png") ? 1 : 0;
		if(isUploadVerification) {
			filecount += File.Exists(communityRoot + "WorkshopPreview.png") ? 1 : 0;
		}
		filecount += File.Exists(communityRoot + "CharacterSelect.png") ? 1 : 0;
		filecount += File.Exists(communityRoot + "Description.txt") ? 1 : 0;

		filecount += File.Exists(communityRoot + "manifest") ? 1 : 0;

		if(filecount == maxFileCount) {
			byte[] encData = File.ReadAllBytes(communityRoot + "manifest");
			string rawManifest;
			EncryptionManager.DecryptData(encData, out rawManifest);
		
			// The decrypted text is split on the literal separator, and its second segment on ';'.
			// Field 0 is the base character index and field 1 is the owner SteamID. A workshop ID
			// is read only when there are exactly three fields.
			string[] manifestData = rawManifest.Split(new string[]{"[][][][][][]"}, System.StringSplitOptions.None)[1].Split(';');
			CharacterBase = (ECharacters)(int.Parse (manifestData[0]));
			SteamOwner = new SteamTypes.SteamID(ulong.Parse(manifestData[1]));

			if(manifestData.Length == 3) {
				this.WorkshopID = manifestData[2];
			}

			StoreTags = new List<string>();
			StoreTags.Add("Character Skin - " + CharacterBase);

			// The first line must contain '='. Everything after its first '=' is rejoined, so
			// "title=A=B" yields "A=B". The description starts from the third line; each line is
			// appended with a newline.
			string[] workshopData = File.ReadAllLines(communityRoot + "Description.txt");

			string[] v = workshopData[0].Split('=');
			if(v.Length > 2) {
				string nstr = v[1];
				for(int i = 2; i < v.Length; i++) {
					nstr += "=" + v[i];
				}
				v[1] = nstr;
			}
			this.WorkshopTitle = v[1];

			if(string.IsNullOrEmpty(this.WorkshopTitle)) {
				this.WorkshopTitle = "ERROR: NAME NOT FOUND";
			}

			this.WorkshopDescription = string.Empty;
			for(int i = 2; i < workshopData.Length; i++) {
				this.WorkshopDescription += workshopData[i] + "\n";
			}
			this.IsValid = true;
		} else {
			this.IsValid = false;
		}
	}
}
