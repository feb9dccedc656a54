/*
 * Drives a tk2d text label from the localisation tables. Start picks the font and scale for the
 * active language and fills in the text from LanguageKeyIndex, and FixedUpdate runs Start again
 * whenever the active language changes. SetText applies the scale rules again, pads "[button]"
 * tags with spaces and shrinks the text to fit a width. It also shifts gutter labels that run past
 * the MenuCamera's right edge and places a ContextButtonIcon where the tag was. StartTicker makes
 * Update count the text up to a number over about one second.
 */
using UnityEngine;

public class TFLabel : MonoBehaviour
{
    public tk2dTextMesh mainText;
    public ContextButtonIcon _contextIcon;

    public bool IsGutterLabel = false;

    public ELanguageCategory LanguageCategory = ELanguageCategory.Menu;
    /// <summary>
    /// -2 leaves the authored text; -1 joins entries 20, 22, 24 and 26 for the credits; any other
    /// value is a key into LanguageCategory.
    /// </summary>
    public int LanguageKeyIndex = -2;
    public float FontSize = 1f;
    public float MaxWidthBeforeScale = 0f;

    public bool IgnoreContextIcon = false;
    private tk2dFontData origFontData;

    public bool bPreventResize = false;

    /// <summary>
    /// Multiplies origScale for "Outage Standard data" labels in Russian, unless bPreventResize is
    /// set.
    /// </summary>
    public float russianScale = 1.5f;

    private bool bTicking;
    private float targetTick;
    private float currentTick;

    public string LabelCaption;
    private float tickerTime = 0f;

    private ELanguage _cacheLanguage;

    private Vector3 origScale;
    private Vector3 origPos;

    /// <summary>
    /// Indexed by the active language's enum value, and read only for "Outage Standard data" labels
    /// when it has entries, so it must cover each language that can be active then.
    /// </summary>
    public float[] outageOffset;

    public Color ColourA
    {
        get
        {
            return mainText.color;            
        }
    }

    public Color ColourB
    {
        get 
        {
            return mainText.color2;            
        }
    }

    public void Start()
    {
        if (mainText == null)
        {
            mainText = GetComponent<tk2dTextMesh>();
        }

        // These are captured only on the first run, so later runs from FixedUpdate scale from the
        // authored values rather than compounding: an authored scale of 1 stays at 2 instead of
        // growing to 4.
        if (origFontData == null)
        {
            origFontData = mainText.font;
            origScale = transform.localScale;
            origPos = transform.position;
        }

//Apply desired language
            if (GameSettings.Languages.ActiveLanguage == ELanguage.Russian)
            {
                // origFontData keeps the authored font after a Russian font is assigned, so this
                // name check still holds after a switch.
                if (origFontData.name == "Outage Standard data" && !bPreventResize)
                {
                    transform.localScale = origScale * russianScale;
                }

                if (IsGutterLabel)
                {
                    mainText.font = GameSettings.instance.RussianFontObject;
                }
                else
                {
                    mainText.font = GameSettings.instance.RussianUIFontObject;
                }
                mainText.Commit();
            }
            else
            {
                // Outside Russian, "Outage Standard data" labels are shown at double their
                // authored scale and other fonts at their authored scale; either way the authored
                // font is put back.
                if (origFontData.name == "Outage Standard data")
                {
                    if (!bPreventResize)
                    {
                        transform.localScale = origScale * 2f;
                    }
                }
                else
                {
                    if (!bPreventResize)
                    {
                        transform.localScale = origScale;
                    }
                }

                mainText.font = origFontData;
                mainText.Commit();
            }

            if (LanguageKeyIndex != -2)
            {
                if (LanguageKeyIndex == -1)
                {
                    //Special credits combine
                    string credits = GameSettings.Languages.GetLanguageForKey(LanguageCategory, 20);
                    credits += GameSettings.Languages.GetLanguageForKey(LanguageCategory, 22);
                    credits += GameSettings.Languages.GetLanguageForKey(LanguageCategory, 24);
                    credits += GameSettings.Languages.GetLanguageForKey(LanguageCategory, 26);

                    SetText(credits);
                }
                else
                {
                    SetText(GameSettings.Languages.GetLanguageForKey(LanguageCategory, LanguageKeyIndex));
                }
            }

            _cacheLanguage = GameSettings.Languages.ActiveLanguage;


        
    }

    //e.g. Score update on gutter
    public void StartTicker(int target)
    {
        if (target != -1)
        {
            bTicking = true;
            targetTick = target;
            currentTick = 0f;
            tickerTime = 0f;
        }
    }

    void Update()
    {
        if (bTicking)
        {
            // tickerTime also serves as the Lerp factor, so each frame closes a growing share of
            // the gap and the frame that reaches 1 lands on the target. With a target of 100 and a
            // first frame at 0.1, the text shows 10; the next frame, at 0.2, shows 28.
            tickerTime += Time.deltaTime;
            if (tickerTime >= 1f)
            {
                tickerTime = 1f;
                bTicking = false;
            }

            currentTick = Mathf.Lerp(currentTick, targetTick, tickerTime);
            mainText.text = ((int)currentTick).ToString();
        }
    }

    void FixedUpdate()
    {
        // Skips the language check until GameSettings and its language table exist.
        if (GameSettings.instance == null || GameSettings.Languages == null)
        {
            return;
        }

        //Language change check
        if (_cacheLanguage != GameSettings.Languages.ActiveLanguage)
        {
            Start();
        }
    }

    public void Show()
    {
        mainText.renderer.enabled = true;
    }

    public void Hide()
    {
        mainText.renderer.enabled = false;
    }

    public void SetColour(Color a, Color b, bool gradient)
    {
        mainText.color = a;
        mainText.color2 = b;
    }

    public void SetText(string text, bool enableShadow = true, float fSize = 1f)
    {
        if (mainText == null)
        {
            mainText = GetComponent<tk2dTextMesh>();
        }

        LabelCaption = text;

        // SetText can run before Start, so it captures the original scale, position and font
        // itself while they are still unset.
        if (origScale == Vector3.zero)
        {
            origScale = transform.localScale;
            origPos = transform.position;
        }

        if (origFontData == null)
        {
            origFontData = mainText.font;
        }

        // When resizing is allowed, the language rules below replace this scale in every language
        // other than Russian, so fSize only lasts for Russian labels in other fonts.
        if (fSize != 1f)
        {
            if (!bPreventResize)
            {
                transform.localScale = Vector3.one * fSize;
            }
        }

        if (GameSettings.Languages.ActiveLanguage != ELanguage.Russian)
        {
            if (origFontData == null)
            {
                origFontData = mainText.font;
            }

            if (origFontData.name == "Outage Standard data")
            {
                if (!bPreventResize)
                {
                    transform.localScale = origScale * 2f;
                }
            }
            else
            {
                if (!bPreventResize)
                {
                    transform.localScale = origScale;
                }
            }
        }
        else
        {
            if (origFontData.name == "Outage Standard data")
            {
                if (!bPreventResize)
                {
                    transform.localScale = origScale * russianScale;
                }
            }
        }

        //Add edge padding for button icons
        string original = text;
        // Each "[button]" becomes blank space for the icon to sit over: five spaces for "Outage
        // Standard data" outside Russian and three otherwise. Gutter labels always get nine, taken
        // from the untouched text.
        text = text.Replace("[button]", origFontData.name == "Outage Standard data" && GameSettings.Languages.ActiveLanguage != ELanguage.Russian ? "     " : "   ");
        if (IsGutterLabel)
        {
            text = original.Replace("[button]", "         ");
        }

        mainText.text = text;
        mainText.Commit();

        //Scale to fit width
        if (MaxWidthBeforeScale > 0f)
        {
            // The padded text is measured. If it is wider than the limit, the scale is divided by
            // the ratio: a width of 6 against a limit of 4 gives origScale / 1.5, which replaces
            // the language scaling above.
            Bounds estimate = mainText.GetEstimatedMeshBoundsForString(text);
            if (estimate.size.x > MaxWidthBeforeScale)
            {
                transform.localScale = origScale / (estimate.size.x / MaxWidthBeforeScale);
            }
        }

        //Re-realign in the gutter
        if (IsGutterLabel)
        {
            Camera ui = GameObject.Find("MenuCamera").GetComponent<Camera>();
            // The right bounds edge becomes a viewport fraction, and above 1 it lies past the
            // camera's edge. The overshoot in pixels plus 50, divided by 100, moves the label left
            // in world units: 30 pixels over moves it 0.8. An object named MenuCamera must exist.
            Vector3 convert = ui.WorldToViewportPoint(mainText.renderer.bounds.max);

            if (convert.x * ui.pixelWidth > ui.pixelWidth)
            {
                float offset = convert.x * ui.pixelWidth - ui.pixelWidth;

                Vector3 newPos = origPos - new Vector3((offset + 50f) / 100f, 0f, 0f); //shift text to prevent outage cutoff
                transform.position = newPos;

                Debug.Log("Buffering offset");
            }
            else
            {
                transform.position = origPos;
            }
        }

        //Search for custom [button] tag in case of old-format localization XML data
        if (original.ToLower().Contains("[button]") && !IgnoreContextIcon)
        {
            // With no icon assigned, the first child must carry a ContextButtonIcon.
            if (_contextIcon == null) { _contextIcon = transform.GetChild(0).gameObject.GetComponent<ContextButtonIcon>(); }
            _contextIcon.gameObject.SetActive(true);

            string measure = original.Substring(0, original.ToLower().IndexOf("[button]")) + "  "; //gib space
            Bounds firstEstimate = mainText.GetEstimatedMeshBoundsForString(measure);
            Bounds secondEstimate = mainText.GetEstimatedMeshBoundsForString(text);

            // Takes the label's x, minus half the padded width, plus the width of the text before
            // the tag with two spaces, plus a per-language nudge. This puts the icon where the tag
            // sits when the text is centred on the label's position.
            float newOffset = transform.position.x - (secondEstimate.size.x / 2) + firstEstimate.size.x + (GameSettings.Languages.ActiveLanguage == ELanguage.Russian ? 0.125f : 0.2f);

            //Prevent weird offsets
            if (origFontData.name == "Outage Standard data" && outageOffset.Length > 0)
            {
                newOffset = transform.position.x - (secondEstimate.size.x / 2) + firstEstimate.size.x + outageOffset[(int)GameSettings.Languages.ActiveLanguage];


                // When outageOffset has entries, the scale is reset by language, which overrides
                // any width fitting: the authored scale in English, about 0.88 of it in Russian
                // and 0.72 otherwise.
                if (GameSettings.Languages.ActiveLanguage == ELanguage.English)
                {
                    transform.localScale = origScale;
                }
                else if (GameSettings.Languages.ActiveLanguage == ELanguage.Russian)
                {
                    transform.localScale = origScale * 0.8822711f;
                }
                else
                {
                    transform.localScale = origScale * 0.7199999f;
                }
            }

          Vector3 leftSide = new Vector3(newOffset, transform.position.y, transform.position.z);
          _contextIcon.transform.position = leftSide;
        }
        else if (_contextIcon != null)
        {
            // Text without the tag hides an icon that an earlier call showed.
            _contextIcon.gameObject.SetActive(false);
        }

    }
}
