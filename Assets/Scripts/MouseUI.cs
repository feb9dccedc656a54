using UnityEngine;

/*PURPOSE: click and hover detector - must be attached to the text label object itself*/
public class MouseUI : MonoBehaviour
{
    public bool AllowMouseover = true;
    public bool AllowClick = true;

    public GameObject LinkedObject; //What script we should message

    public bool bAllocateDirector = false;
    public int ItemIndex = 0; //Unique ID of this object for use in switch statements upon message reception
    public int SecondaryIndex = 0; //Custom variable not used always
    public bool SendAsDoubleIndex = false; //If the secondary index should be sent
    public string ItemAction; //If idle - do X, if idle and clicked - do Y etc

    public bool AllowMenuHighlight = false; //For bigger menu icons
    public bool MaintainHighlight = false;

    public tk2dSprite menuSprite;
    private string spritePrefix;

    public GameObject _arrows; //Unity2D arrow widget for selected items

    void Start()
    {
        // Only fills LinkedObject when none was assigned.
        if (LinkedObject == null && bAllocateDirector)
        {
            LinkedObject = GameSettings.instance.gameObject;
        }

        if (AllowMenuHighlight)
        {
            if (menuSprite == null)
            {
                menuSprite = GetComponent<tk2dSprite>();
                // Falls back to the parent's sprite, so the label can be a child of the highlight
                // sprite.
                if (menuSprite == null ) { menuSprite = transform.parent.GetComponent<tk2dSprite>(); }
            }

            if (menuSprite != null)
            {
                // Order matters: "inactive" is stripped before "active", or removing "active"
                // first would leave "in" behind. Example: "btn_inactive" becomes "btn_", later set
                // as "btn_active".
                spritePrefix = menuSprite.CurrentSprite.name.Replace("inactive", string.Empty);
                spritePrefix = spritePrefix.Replace("active", string.Empty);
            }
        }
    }

    void OnDisable()
    {
        if (menuSprite != null)
        {
            // The sprite may sit on the parent, so its renderer is hidden along with this object.
            menuSprite.renderer.enabled = false; 
        }
    }

    void OnEnable()
    {
        if (menuSprite != null)
        {
            menuSprite.renderer.enabled = true;
        }
    }

    public void ShowArrows(bool show = true)
    {
        if (_arrows != null)
        {
            _arrows.SetActive(show);
        }
    }

    public void ShowAll(bool show = true)
    {
        ShowArrows(show);
        ShowHighlight(show);
    }

    public void ShowHighlight(bool show)
    {
        if (AllowMenuHighlight)
        {
            if (menuSprite == null)
            {
                menuSprite = GetComponent<tk2dSprite>();
                if (menuSprite == null)
                {
                    menuSprite = transform.parent.GetComponent<tk2dSprite>();
                    spritePrefix = menuSprite.CurrentSprite.name.Replace("inactive", string.Empty);
                    spritePrefix = spritePrefix.Replace("active", string.Empty);
                }
            }

            // Both prefix + "active" and prefix + "inactive" must exist as sprite names.
            menuSprite.SetSprite(spritePrefix + (show ? "active" : "inactive"));
        }
    }

    //Check for when mouse has to be explicitly over the object
    void OnMouseEnter()
    {
        if (AllowMenuHighlight)
        {
            if (menuSprite == null)
            {
                menuSprite = GetComponent<tk2dSprite>();
                if (menuSprite == null) { menuSprite = transform.parent.GetComponent<tk2dSprite>(); }
            }

            if (_arrows) { ShowArrows(true); }

            menuSprite.SetSprite(spritePrefix + "active");
        }



        // Highlighting above runs before this check, so it still happens when AllowMouseover is
        // false.
        if (!AllowMouseover)
        {
            return;
        }

        //Notification
        if (LinkedObject != null)
        {
            if (SendAsDoubleIndex)
            {
                // With SendAsDoubleIndex the receiver gets a string such as "2-1" (ItemIndex 2,
                // SecondaryIndex 1) instead of an int.
                LinkedObject.SendMessage("ChangeSelection", ItemIndex+ "-" +SecondaryIndex, SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                LinkedObject.SendMessage("ChangeSelection", ItemIndex, SendMessageOptions.DontRequireReceiver);
            }
        }        
    }

    void OnMouseExit()
    {
        Vector3 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // Moving the point to the collider's centre depth makes the test depend only on x and y.
        mousePosition.z = collider.bounds.center.z;

        // The highlight clears only when the mouse, projected to that depth, lies outside the
        // collider's bounds.
        if (!collider.bounds.Contains(mousePosition))
        {
            if (AllowMenuHighlight && !MaintainHighlight)
            {
                menuSprite.SetSprite(spritePrefix + "inactive");
                if (_arrows) { ShowArrows(false); }
            }            
        }
    }

    //Check for when the user has actively pressed the mouse down
    void OnMouseDown()
    {
        if (!AllowClick)
        {
            return;
        }

        if (LinkedObject != null)
        {
            // Clicks send ItemAction, while hovering sends the index.
            LinkedObject.SendMessage("ConfirmSelection", ItemAction, SendMessageOptions.DontRequireReceiver);            
        }
    }
}
