using UnityEngine;

/*Purpose: to destroy objects after a very brief period, to make hits register as impacts to the target*/

public class TimedDestroy : MonoBehaviour 
{
    void Start()
    {
        // The object is removed 0.8 seconds after it starts.
        Destroy(gameObject, 0.8f);
    }
}
