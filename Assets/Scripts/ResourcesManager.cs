/*
 * Loads and caches Spine skeleton assets for the built-in heroes and enemies, thumbnail textures
 * for the heroes, and a list of community characters found in Workshop folders. It also hands out
 * prefabs from an array set in the inspector. Start stores the instance and calls Initialise,
 * which prepares the Workshop folders, fills the hero and enemy libraries from Resources, then
 * builds the community list through Rebuild. The caches are static, but the prefab lookups read
 * the instance field set in Start. Initialise must run before the Request methods or
 * RegisterSkeletonJson, because it creates the collections they read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Spine;
using ICSharpCode.SharpZipLib.Zip;

using System.IO;

public class ResourcesManager : MonoBehaviour
{
    /// <summary>
    /// Keyed by hero name. Each entry holds three textures taken from the assets at folder
    /// positions 3 to 5.
    /// </summary>
    static Dictionary<string, Texture2D[]> _textureLibrary;
    /// <summary>
    /// Keyed by the index passed in LoadCoreTextures. Each entry holds six skeleton assets in slot
    /// order.
    /// </summary>
    static Dictionary<int, SkeletonDataAsset[]> _assetLibrary;
    /// <summary>
    /// Keyed by enemy folder name. Each entry holds six assets, or one for the entries loaded with
    /// a count argument.
    /// </summary>
    static Dictionary<string, SkeletonDataAsset[]> _enemyAssetLibrary;
    /// <summary>
    /// Replaced by Rebuild and extended by AddToManager.
    /// </summary>
    static List<CommunityItem> _communityLibrary;
    static Dictionary<string, GameObject> _prefabs;

    public static ResourcesManager instance;

    public static string MyHeroesPath;

    public UnityEngine.Object[] PublicPrefab;

    static List<GameObject> Prefabs;

    /// <summary>
    /// Keyed by sprite collection name. It is null until Initialise creates it, so registering any
    /// earlier would throw.
    /// </summary>
    static Dictionary<string, SkeletonJson> _skeletonJson;

    [ContextMenu("Load From Prefabs/Global")]
    static void PopulatePrefabList()
    {
    }

    void Start()
    {
        // RequestPrefab and RequestAndCreatePrefab read this field, so they fail if called before
        // Start has run.
        instance = this;
        Initialise();
    }

    /// <summary>
    /// The first registration for a name wins, and later ones are ignored.
    /// </summary>
    public static void RegisterSkeletonJson(string loader, SkeletonJson json)
    {
        if (!_skeletonJson.ContainsKey(loader))
        {
            _skeletonJson.Add(loader, json);
        }
    }

    public static SkeletonJson GetSkeletonJson(string loader)
    {
        if (_skeletonJson != null && _skeletonJson.ContainsKey(loader))
        {
            return _skeletonJson[loader];
        }

        return null;
    }

    public static void Initialise()
    {
        LoadPrefabs();
        // Created before LoadEnemyAssets registers into it. Calling Initialise again replaces it
        // and drops the earlier entries.
        _skeletonJson = new Dictionary<string, SkeletonJson>();
        List<string> _dirPaths = new List<string> { 
            "My Heroes", 
            "Downloaded", 
            "Packages",
            "Upload"
        };

        MyHeroesPath = Application.dataPath + "/Workshop/" + _dirPaths[0];
        
        // The temp folder is only emptied when it already exists. It is not created otherwise.
        if (Directory.Exists(Application.persistentDataPath + "/temp"))
        {
            Directory.Delete(Application.persistentDataPath + "/temp", true);
            Directory.CreateDirectory(Application.persistentDataPath + "/temp");
        }

        // If Workshop is missing, all four subfolders are created. If it exists, only the missing
        // subfolders are added.
        if (!Directory.Exists(Application.dataPath + "/Workshop"))
        {
            Directory.CreateDirectory(Application.dataPath + "/Workshop");
                        
            for (int i = 0; i < _dirPaths.Count; i++)
            {
                
                Directory.CreateDirectory(Application.dataPath + "/Workshop/" + _dirPaths[i]);
            }
        }
        else
        {
            for (int i = 0; i < _dirPaths.Count; i++)
            {
                var destinationDir = (Application.dataPath + "/Workshop/" + _dirPaths[i]);
                if (!Directory.Exists(destinationDir))
                {
                    Directory.CreateDirectory(destinationDir);
                }
            }
        }
        

        DirectoryInfo di = new DirectoryInfo(Application.dataPath + "/Workshop");
        // Top-level Workshop folders whose names contain "New Character" are moved into My Heroes.
        // A folder is left in place if My Heroes already holds one with the same name.
        foreach (DirectoryInfo directory in di.GetDirectories())
        {
            if (directory.Name.Contains("New Character") == true)
            {
                if (!Directory.Exists(MyHeroesPath + "/" + directory.Name))
                    Directory.Move(directory.FullName, MyHeroesPath + "/" + directory.Name);
                continue;
            }
            
        }
        // Order matters here. LoadCoreTextures creates _assetLibrary, LoadEnemyAssets fills the
        // JSON dictionary made above, and Rebuild scans the folders created earlier.
        LoadCoreTextures();
        LoadEnemyAssets();
        Rebuild();

    }

    static void LoadEnemyAssets()
    {
        _enemyAssetLibrary = new Dictionary<string, SkeletonDataAsset[]>();
        // Each name is a folder under SpineAnimations in Resources. A repeated name would throw
        // from Dictionary.Add.
        LoadEnemyAssets("BUCKETHEAD");
            LoadEnemyAssets("BUCKETHEAD2");
            LoadEnemyAssets("HEAVY SEC");
            LoadEnemyAssets("HEAVY SEC DAMAGED");
            LoadEnemyAssets("MILITIA A");
            LoadEnemyAssets("MILITIA A2");
            LoadEnemyAssets("MILITIA B");
            LoadEnemyAssets("MILITIA B2");
            LoadEnemyAssets("PREDATOR");
            LoadEnemyAssets("PUNK A");
            LoadEnemyAssets("PUNK B");
            LoadEnemyAssets("PUNK C");
            LoadEnemyAssets("RADIO");
            LoadEnemyAssets("SECURITY A");
            LoadEnemyAssets("STALKER A1");
            LoadEnemyAssets("STALKER A2");
            LoadEnemyAssets("STALKER B1");
            LoadEnemyAssets("STALKER C1");
            LoadEnemyAssets("STALKER D1");
            LoadEnemyAssets("STALKER E1");
            LoadEnemyAssets("ZOMBIE A1", 1);
            LoadEnemyAssets("ZOMBIE B1", 1);
            LoadEnemyAssets("ZOMBIE C1", 1);
    }
    
    /// <summary>
    /// Stores only the first loaded asset, as a one-element array. No SkeletonJson is registered
    /// for these entries.
    /// </summary>
    static void LoadEnemyAssets(string assetName, int maxItems)
    {
        var folderAssets = Resources.LoadAll("SpineAnimations/" + assetName);
        _enemyAssetLibrary.Add(assetName, new SkeletonDataAsset[]
            {
                (SkeletonDataAsset) folderAssets[0]
            });
    }
    
    static void LoadEnemyAssets(string assetName)
    {
        var folderAssets = Resources.LoadAll("SpineAnimations/" + assetName);


        //
        //  Load each of the directions

        var hero = new SkeletonDataAsset[6];
        // Folder positions 3, 4 and 5 fill slots 0 to 2, and positions 0, 1 and 2 fill slots 3 to
        // 5. The folder needs at least six SkeletonDataAssets, or an index or cast exception is
        // thrown.
        hero[0] = (SkeletonDataAsset)folderAssets[3];
        hero[1] = (SkeletonDataAsset)folderAssets[4];
        hero[2] = (SkeletonDataAsset)folderAssets[5];
        hero[3] = (SkeletonDataAsset)folderAssets[0];
        hero[4] = (SkeletonDataAsset)folderAssets[1];
        hero[5] = (SkeletonDataAsset)folderAssets[2];
        _enemyAssetLibrary.Add(assetName, hero);

        // Each of the six assets gets a SkeletonJson built over its sprite collection. It is
        // registered under the collection's name, so collections that share a name keep only the
        // first.
        for (int i = 0; i < 6; i++)
        {
            var atlasLoader = new SpriteCollectionAttachmentLoader(hero[i].spriteCollection);
            var json = new SkeletonJson(atlasLoader);

            RegisterSkeletonJson(hero[i].spriteCollection.name, json);
        }
    }


    static void LoadPrefabs()
    {
    }

    public static GameObject RequestPrefab(string prefabName)
    {
    
        // Searches PublicPrefab by name and takes the first match when names repeat.
        UnityEngine.Object prefab = instance.PublicPrefab.Where(p => p.name == prefabName).FirstOrDefault();


        if (prefab == null)
        {
            // An unknown name throws instead of returning null.
            throw new UnityException("Request Prefab (" + prefabName + ") not in ResourceManager list");
        }

        return (GameObject)prefab;
    }

    public static GameObject RequestAndCreatePrefab(string prefabName)
    {

        UnityEngine.Object prefab = instance.PublicPrefab.Where(p => p.name == prefabName).FirstOrDefault();


        if (prefab == null)
        {
            throw new UnityException("Request Prefab (" + prefabName + ") not in ResourceManager list");
        }

        // Uses the same lookup as RequestPrefab but instantiates a new copy on every call.
        return (GameObject)GameObject.Instantiate(prefab);
    }

    public static void Rebuild()
    {
        var community = Application.dataPath + "/Workshop/Downloaded";
        
        // The list is rebuilt from scratch, so items added through AddToManager from other paths
        // are dropped.
        _communityLibrary = new List<CommunityItem>();

        DirectoryInfo dir = new DirectoryInfo(Application.dataPath + "/Workshop/My Heroes");
        // Each direct subfolder of My Heroes becomes one item.
        foreach (DirectoryInfo directory in dir.GetDirectories())
        {
            _communityLibrary.Add(new CommunityItem(directory.FullName, false));

        }


        DirectoryInfo outer = new DirectoryInfo(community);
        // Downloaded is scanned two levels deep, and only the grandchild folders become items. For
        // example, Downloaded/A/B yields one item for B and none for A.
        foreach (DirectoryInfo directory in outer.GetDirectories())
        {
            DirectoryInfo[] items = directory.GetDirectories();
            foreach (DirectoryInfo subDir in items)
            {
                _communityLibrary.Add(new CommunityItem(subDir.FullName, false));
            }
        }
    }

    public static void AddToManager(string path) {
        var output = new CommunityItem(path, false);
        // Items are deduplicated by WorkshopID, so a path whose ID is already listed is ignored.
        var count = _communityLibrary.Where(p => p.WorkshopID == output.WorkshopID).Count();
        if (count == 0)
        {
            _communityLibrary.Add(output);
        }

    }

    public static SkeletonDataAsset[] RequestDataAssetsForHero(int heroIndex)
    {
        // Throws KeyNotFoundException for an unknown index. The indices filled are 0 to 5.
        return _assetLibrary[heroIndex];
    }

    public static SkeletonDataAsset[] RequestDataAssetsForEnemy(string enemyName)
    {
        return _enemyAssetLibrary[enemyName];
    }
    static void LoadCoreTextures()
    {
        _textureLibrary = new Dictionary<string, Texture2D[]>();
        _assetLibrary = new Dictionary<int, SkeletonDataAsset[]>();

        // ROBOROB is stored under index 3 and CONCHITA under 4, so hero index order differs from
        // the order of these calls.
        _textureLibrary.Add("MATRIX", LoadCoreAsset("MATRIX", 0));
        _textureLibrary.Add("DILLON", LoadCoreAsset("DILLON", 1));
        _textureLibrary.Add("MAD MACK", LoadCoreAsset("MAD MACK", 2));
        _textureLibrary.Add("CONCHITA", LoadCoreAsset("CONCHITA", 4));
        _textureLibrary.Add("ROBOROB", LoadCoreAsset("ROBOROB", 3));
        _textureLibrary.Add("HENK", LoadCoreAsset("HENK", 5));


    }

    public static string[] GetWorkshopCharacterNames()
    {
        if(_communityLibrary != null && _communityLibrary.Count > 0)
        {
            // Returns only the IsValid items, in list order. This is the same filter
            // RequestCommunityItem uses, so positions here match its indices.
            return _communityLibrary.Where(p => p.IsValid).Select(p => p.WorkshopID).ToArray();
        } else
        {
            return new string[0] { 
            
            };
        }
    }


    static Texture2D[] LoadCoreAsset(string charName, int index)
    {
        var assets = Resources.LoadAll("SpineAnimations/" + charName);

        
        //
        //  Need the Texture2D for showing as an image thumbnail
        var images = new Texture2D[3];

        // Each thumbnail is the _MainTex of the first material of the assets at positions 3 to 5,
        // which are the same assets that become hero slots 0 to 2.
        images[0] = ((SkeletonDataAsset)assets[3]).spriteCollection.materials[0].GetTexture("_MainTex") as Texture2D;
        images[1] = ((SkeletonDataAsset)assets[4]).spriteCollection.materials[0].GetTexture("_MainTex") as Texture2D;
        images[2] = ((SkeletonDataAsset)assets[5]).spriteCollection.materials[0].GetTexture("_MainTex") as Texture2D;

        var hero = new SkeletonDataAsset[6];
        hero[0] = (SkeletonDataAsset) assets[3];
        hero[1] = (SkeletonDataAsset) assets[4];
        hero[2] = (SkeletonDataAsset) assets[5];
        hero[3] = (SkeletonDataAsset) assets[0];
        hero[4] = (SkeletonDataAsset) assets[1];
        hero[5] = (SkeletonDataAsset) assets[2];
        _assetLibrary.Add(index, hero);
        return images;
        
    }

    public static CommunityItem RequestCommunityItem(int playerChoiceIndex)
    {
        if(_communityLibrary.Count > 0)
        { 
            var items = _communityLibrary.Where(p => p.IsValid).ToArray();
            // The index counts valid items only. With items [invalid, X], index 0 returns X. An
            // index out of range throws.
            return items[playerChoiceIndex];
        } else
        {
            return null;
        }

    }

    public static CommunityItem RequestTexturesForWorkshop(string workshopID)
    {
        if (_communityLibrary.Count > 0)
        {
            var item = _communityLibrary.Where(p => p.WorkshopID == workshopID).ToArray();
            // Returns null when no item, or more than one item, has the ID.
            if (item.Length == 1)
            {
                return item[0];
            }
        } 
        
        return null;
 
    }

    public static Texture2D[] RequestTexturesForHero(string heroName)
    {
        // Returns null for names not loaded in LoadCoreTextures.
        if (_textureLibrary.ContainsKey(heroName))
        {
            return _textureLibrary[heroName];
        }

        return null;
    }
}
