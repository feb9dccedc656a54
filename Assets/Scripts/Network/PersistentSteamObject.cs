using UnityEngine;
using Steamworks;



	public class PersistentSteamObject : MonoBehaviour {

	    //Make a Singleton
	    static PersistentSteamObject instance;

	    //This Method Insures There's Only ever one instance of the Steamworks Client
	    void Awake() {
	        //If there's no instance, then currently active steamworks object is assigned as the only one
	        if (instance == null) {
	            instance = this;
	        }
	        //Otherwise, destroy this islatest instance;
	        if (instance != null & instance != this) {
	            Destroy(this.gameObject);
	        }
	        //either way, don't destory this object.
	        DontDestroyOnLoad(this.gameObject);
	    }
	}
