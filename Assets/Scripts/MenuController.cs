using UnityEngine;

//Purpose: to manage game standard menu navigation, as Unity doesn't provide a built-in component for this.

public class MenuController : MonoBehaviour
{
    public GameObject TargetObject;

    public string[] MenuOptions; //List of options to send as messages upon user confirmation
    public GameObject MenuCursor;

    /// <summary>
    /// This class only holds these settings; it never moves MenuCursor itself.
    /// </summary>
    public Vector3 CursorBasePosition;
    public float HeightIntervals = 0;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
