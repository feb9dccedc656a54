using UnityEngine;
using System.IO;
using System.Collections;

/*Purpose: to handle per-player UI rendering, update UI with message calls.
 Just a utility, shouldn't have any processing steps that relate to real gameplay. View-only stuff.*/

public class PlayerUIHandler : MonoBehaviour
{
    public int playerIndex; // Must correspond to the correct player number for multiplayer sync

    public Transform hpBar; //The green part of the HP bar
    public Transform staminaBar; // The blue part of the Stamina bar

    public Transform xpBar; // the orange part of the XP/score bar

    public tk2dSprite profilePic; //The profile picture of the character (the yellow portrait on the top)

    public SpriteRenderer workshopSpriteRenderer; //Custom players
            private bool bPulsing = false; //If we're flashing red

    public tk2dTextMesh ammoBar;
    public tk2dTextMesh cashBar;
    public tk2dTextMesh pointsBar;

    public tk2dTextMesh ComboText; //The score count + colour
    public tk2dTextMesh MultiplierText; //The X2, X3 etc

    public tk2dSprite weaponShield; //The shield behind the weapon which displays what you're using + reloading
    public GameObject[] _grenades; //The grenade slices to show how many you have left
    public tk2dSprite hpSprite; //The sprite that shows the green/amber/red of your current health

    public tk2dTextMesh _grenadeText; //Just the "f" symbol, he's really a bomb
    public tk2dSprite weaponBG; //The background of the weapons (primary / secondary frame, sprite changes)

    public Transform damageBar;
    private float _reduceDamageTimer = 0;
    private float lastHPVal = 0f;

    private Vector3 xpScale;
    private Vector3 staminaScale;
    private Vector3 hpScale;


    private int _grenadeIndex = 3;

    //Configure initial sprites
    void Start()
    {
        // These are the full widths of the stamina and HP bars; widths are scaled from them, so HP
        // 0.5 gives x = 0.44.
        staminaScale = Vector3.one * 0.75f;
        hpScale = Vector3.one * 0.88f;
        hpSprite = hpBar.GetComponent<tk2dSprite>();
        lastHPVal = 1f;
        _grenadeText.text = "3";
        ComboText.renderer.enabled = false;
        MultiplierText.renderer.enabled = false;
        MultiplierText.text = string.Empty;

        HideYellow();    
    }

    IEnumerator LoadWorkshopPic(CommunityItem item)
    {
        // Start a download of the given URL
        string path = item.loadingRoot + "HUD.png";
        WWW www = new WWW("file://" + path);

        // wait until the download is done
        while (!www.isDone)
        {
            yield return null;
        }

        workshopSpriteRenderer.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f)); // assign it to your texture
        // Hides the built-in portrait so the workshop image shows in its place.
        profilePic.renderer.enabled = false;
    }

    public void SetProfilePic(int picID)
    {
        // IDs 0 to 5 are built-in portraits; 6 and up map to community item picID - 6, so ID 6 is
        // item 0.
        if (picID > 5) //Workshop
        {
            CommunityItem item = ResourcesManager.RequestCommunityItem(picID - 6);
            StartCoroutine(LoadWorkshopPic(item));
        }
        else
        {
            workshopSpriteRenderer.enabled = false;
        
            switch (picID)
            {
                case 0:
                     profilePic.SetSprite("CHARACTERS_JOHNSTRONG_portrait");
                    break;
                case 1:
                    profilePic.SetSprite("CHARACTERS_MACMILLON_portrait");
                    break;
                case 2:
                    profilePic.SetSprite("CHARACTERS_MILLER_portrait");
                    break;
                case 3:
                    profilePic.SetSprite("CHARACTERS_BIONICCOP_portrait");
                    break;
                case 4:
                    profilePic.SetSprite("CHARACTERS_CONCHITA_portrait");
                    break;
                case 5:
                    profilePic.SetSprite("CHARACTERS_HENK_portrait");
                    break;
            }

            profilePic.renderer.enabled = true;
        }
    }

    public void ResetGrenadeDisplay()
    {
        // The count starts at 3 and this returns it to 3.
        _grenadeIndex = 3;
        _grenadeText.text = "3";
    }

    public void UseGrenade()
    {
        _grenadeIndex--;
        _grenadeText.text = _grenadeIndex.ToString();
    }

    public void UpdateComboDisplay(int score, int combo)
    {
        ComboText.renderer.enabled = true;
        MultiplierText.renderer.enabled = true;
        ComboText.text = string.Empty + score;

        // At combo 1 or less the multiplier text is left as it was.
        if (combo > 1)
        {
            MultiplierText.text = "COMBO " + combo + "x";
        }
    }

    public void ResetComboDisplay(int comboScore)
    {
        ComboText.renderer.enabled = false;
        MultiplierText.renderer.enabled = false;
        MultiplierText.text = string.Empty;

        //Spawn settled score
        ScoreFloater combo = GameDirector.ScoreFloaterPoolManager.RequestObject();
        combo.ActivateCombo(comboScore.ToString(), ComboText.transform.position);
    }

    //Active weapon shield hovering above portrait
    public void SetActiveWeapon(string weaponName, bool isPrimary)
    {
        weaponShield.SetSprite("TF_rig_" + weaponName);
        weaponBG.SetSprite("TF_HUD_weapon_" + (isPrimary ? 1 : 2));
    }

    public void SetAmmo(int currentClip, int totalRemaining, bool bSwapWeapon = false)
    {
        // Clamping keeps negative counts from being shown.
        currentClip = Mathf.Clamp(currentClip, 0, 1000000);
        totalRemaining = Mathf.Clamp(totalRemaining, 0, 1000000);
        ammoBar.text = currentClip + " / " + totalRemaining;
        // A weapon swap updates the text without the shoot flash.
        if (!bSwapWeapon && gameObject.activeInHierarchy)
        {
            StartCoroutine(ShootFlash());
        }
    }

    public void SetCash(int cashAmount)
    {
        cashBar.text = string.Empty + cashAmount;
    }

    public void SetPoints(int points)
    {
        pointsBar.text = string.Empty + points;
    }

    IEnumerator Pulse()
    {
        bPulsing = true;

        Color pulseColour = Color.white;
        float pulseTimer = 0;

        while (bPulsing)
        {
            // With green and blue at |sin(4t)|, the portrait swings between white and red once
            // every pi/4 s, about 0.79 s.
            pulseTimer += Time.deltaTime * 4;
            pulseColour.g = Mathf.Abs(Mathf.Sin(pulseTimer));
            pulseColour.b = Mathf.Abs(Mathf.Sin(pulseTimer));
            profilePic.color = pulseColour; 

            yield return null;
        }

        //Clean up
        profilePic.color = Color.white;
    }

    public void SetReloading()
    {
        ammoBar.text = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1080);
    }

    //Pulse red when taking damage 
    IEnumerator DamageFlash()
    {
        float time = 0;

        // Counts frames, not seconds, so the red tint lasts four frames.
        while (time < 4f)
        {
            time++;
            profilePic.color = Color.red;
            yield return new WaitForEndOfFrame();
        }

        profilePic.color = Color.white;
    }

    IEnumerator ShootFlash()
    {
        float time = 0;

        while (time < 4f)
        {
            time++;
            profilePic.color = Color.yellow;
            yield return new WaitForEndOfFrame();
        }

        profilePic.color = Color.white;
    }

    public void SetXPWidth(float newVal)
    {
    }

    private void HideYellow()
    {
        damageBar.renderer.enabled = false;
    }

    private IEnumerator Shrink()
    {
        // The loop stops if hpScale.x changes mid-animation, letting a newer hit take over.
        float targetVal = hpScale.x;

        //Animate the yellow 'echo' on the HP bar
        Vector3 target = hpScale;
        Vector3 scale = damageBar.localScale;

        while (targetVal == hpScale.x && scale.x != target.x)
        {           
            scale.x = Mathf.Lerp(scale.x, target.x, Time.deltaTime * 2f);
            damageBar.localScale = scale;

            yield return null;
        }
        damageBar.renderer.enabled = false;


    }

    //Animate to new HP width
    public void SetHPWidth(float newVal)
    {
        // Clamping to 0..1 keeps the bar between empty and full width.
        if (newVal < 0f) { newVal = 0f; }
        if (newVal > 1f) { newVal = 1f; }

        hpScale.x = newVal * 0.88f;

        //Apply animation
        hpBar.localScale = hpScale;

        //Enable the damage echo indicator
        if (!damageBar.renderer.enabled)
        {
            damageBar.renderer.enabled = true;
            // hpBar already holds a copy of the new scale, so reusing hpScale here only sizes the
            // echo to the previous HP.
            hpScale.x = lastHPVal * 0.88f;
            damageBar.localScale = hpScale;
        }
        // Restarting the timer keeps the echo visible until 0.5 s after the last hit.
        CancelInvoke("HideYellow");
        Invoke("HideYellow", 0.5f);

        //Flash main profile pic red
        if (newVal < lastHPVal && gameObject.activeInHierarchy)
        {
            StartCoroutine(DamageFlash());
        }

        lastHPVal = newVal;

        //Low health warnings
        if (newVal < 0.33f && !bPulsing && gameObject.activeInHierarchy)
        {
            StartCoroutine(Pulse());
        }

        //HP sprite change
        if (newVal < 0.33f) { hpSprite.SetSprite("HEALTH_TOP"); }
        else
        {
            bPulsing = false;
            profilePic.color = Color.white;
            hpSprite.SetSprite("HEALTH_TOP_GREEN");
        }
    }

    //Debug hit
    void Update()
    {
        // Forces HP to 20%, which shows the echo, red flash and low-health pulse together.
        if (Input.GetKeyDown(KeyCode.M))
        {
            SetHPWidth(0.2f);
        }
    }

    public void SetStaminaWidth(float newVal)
    {
        if (newVal < 0f) { newVal = 0f; }
        if (newVal > 1f) { newVal = 1f; }

        staminaScale.x = newVal * 0.75f;
        staminaBar.localScale = staminaScale;
    }
}
