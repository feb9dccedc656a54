/*
 * Reveals one player's results panel as a timed "slam" sequence: each element in turn appears
 * oversized and transparent, shrinks back to its resting scale while fading in, then triggers a
 * screen shake, a sound and, for labels, a number ticker. Start hides every assigned element, and
 * Slamdown must then be called once to store the stats, choose the picture and rank sprites, and
 * build the ordered object list with a parallel value array. Update drives the sequence from that
 * shared state, alternating a pause timer and a slam timer until every entry has landed. GetColour
 * and SetColour know which indices hold sprites rather than labels.
 */
using UnityEngine;
using System.Collections;

public class ResultsScoreGroup : MonoBehaviour {

    public TFLabel lblShots;
    public TFLabel lblKills;
    public TFLabel lblDeaths;
    public TFLabel lblScore;
    public TFLabel lblCash;

    //End of game stats
    public TFLabel headerShots;
    public TFLabel headerKills;
    public TFLabel headerDeaths;
    public TFLabel headerScore;

    public tk2dSprite PlayerPictureSprite;
    public tk2dSprite PlayerIndexSprite;
    public tk2dSprite PlayerPositionSprite;
    public tk2dSprite headerCash;

    private int heroIndex;
    private int playerPos;
    private int playerIndex;

    private int shots;
    private int kills;
    private int deaths;
    private int score;
    private int cash;
    /// <summary>
    /// Length of one slam in timer units. Update drains timers at three units per second, so 0.4
    /// lasts about 0.13 s of real time.
    /// </summary>
    private float baseSlamTimer = 0.4f;

    private Renderer _slamTargetRenderer;
    private Transform _slamTargetTransform;
    public SpriteRenderer _workshopSprite;
    private Vector3 slamScale;
    private Vector3 baseScale;

    private Color slamColour;
    private Color slamColour2;

    /// <summary>
    /// Position in _objectSequence of the element now slamming. It also selects the matching
    /// _resultValues entry and decides whether the slot is handled as a sprite or a label.
    /// </summary>
    private int _slamIndex;
    private GameObject[] _objectSequence;
    private int ranking;
    private tk2dSprite _slamSprite;
    private TFLabel _slamLabel;
    private bool bFinalResult;
    private float _slamTimer;
    private float _pauseTimer;
    private bool bSlamming;
    private bool bSlamPause;

    /// <summary>
    /// Parallel to _objectSequence: the number each label ticks to, with -1 in header, picture and
    /// player-index slots.
    /// </summary>
    private int[] _resultValues;

    /// <summary>
    /// Hides everything at load so nothing shows before Slamdown reveals it. Each reference is
    /// null-checked, so unassigned fields are skipped.
    /// </summary>
    void Start()
    {
        if (lblShots != null)
            lblShots.renderer.enabled = false;
        if (lblKills != null)
            lblKills.renderer.enabled = false;
        if (lblDeaths != null)
            lblDeaths.renderer.enabled = false;
        if (lblScore != null)
            lblScore.renderer.enabled = false;
        if (lblCash != null)
            lblCash.renderer.enabled = false;
        if (headerShots != null)
            headerShots.renderer.enabled = false;
        if (headerKills != null)
            headerKills.renderer.enabled = false;
        if (headerDeaths != null)
            headerDeaths.renderer.enabled = false;
        if (headerScore != null)
            headerScore.renderer.enabled = false;
        if (headerCash != null)
            headerCash.renderer.enabled = false;

        if (PlayerPictureSprite != null)
            PlayerPictureSprite.renderer.enabled = false;
        if (PlayerIndexSprite != null)
            PlayerIndexSprite.renderer.enabled = false;
        if (PlayerPositionSprite != null)
            PlayerPositionSprite.renderer.enabled = false;

    }

    /// <summary>
    /// Resets the sequence and stores the stats. It starts in the pause phase, so the first element
    /// waits delay / 3 seconds before slamming. With bDoSlam false, Update never advances and the
    /// sequence stays on its first element.
    /// </summary>
    public void Slamdown(bool bDoSlam, bool bFinalResult, float delay, int heroIndex, int playerRank, int playerIndex, int shots, int kills, int deaths, int score, int cash)
    {
        bSlamming = bDoSlam;

        _slamIndex = 0;
        _slamTimer = baseSlamTimer;

        bSlamPause = true;
        _pauseTimer = delay;

        this.shots = shots;
        this.kills = kills;
        this.deaths = deaths;
        this.score = score;
        this.cash = cash;
        slamColour = Color.white;
        slamScale = Vector3.one;

        this.bFinalResult = bFinalResult;

        this.heroIndex = heroIndex;

        this.playerPos = playerRank;

        // Stored one-based, so player index 0 shows the sprite "P1".
        this.playerIndex = playerIndex + 1;

        this.ranking = playerRank;

        //Set up end screen bits

        if (!bFinalResult)
        { 
        //WORKSHOP
        if(heroIndex > 5)
        {
            // Hero indices above 5 are community items, so index 6 requests item 0. The picture
            // loads in a coroutine and may arrive after the slam has begun.
            CommunityItem workshopItem = ResourcesManager.RequestCommunityItem(heroIndex - 6);
            StartCoroutine(SetWorkshopPicture(workshopItem));
        }
        else
        {
            this.PlayerPictureSprite.SetSprite(ProfilePic(heroIndex));
        }

        this.PlayerIndexSprite.SetSprite("P" + this.playerIndex);
        // Rank turns the 0-based rank into an ordinal sprite name. The same rank is also kept in
        // ranking.
        this.PlayerPositionSprite.SetSprite(Rank(playerPos));
        }

        if (!bFinalResult)
        {
            // Round results use twelve entries: the player-index sprite, the picture, then five
            // header/value pairs.
            _objectSequence = new GameObject[12];

            _resultValues = new int[] { -1, -1, -1, shots, -1, kills, -1, deaths, -1, cash, -1, score };

            _objectSequence[0] = PlayerIndexSprite.gameObject;
            // For community heroes, slot 1 uses the workshop SpriteRenderer instead of the tk2d
            // picture. GetColour and SetColour repeat the same heroIndex > 5 test.
            _objectSequence[1] = heroIndex > 5 ? _workshopSprite.gameObject : PlayerPictureSprite.gameObject;
            _objectSequence[2] = headerShots.gameObject;
            _objectSequence[3] = lblShots.gameObject;
            _objectSequence[4] = headerKills.gameObject;
            _objectSequence[5] = lblKills.gameObject;
            _objectSequence[6] = headerDeaths.gameObject;
            _objectSequence[7] = lblDeaths.gameObject;
            _objectSequence[8] = headerCash.gameObject;
            _objectSequence[9] = lblCash.gameObject;
            _objectSequence[10] = headerScore.gameObject;
            _objectSequence[11] = lblScore.gameObject;
        }
        else
        {
            // Final results use eight label entries, with the score pair first and no picture or
            // rank sprites.
            _objectSequence = new GameObject[8];

            _resultValues = new int[] { -1, score, -1, shots, -1, kills, -1, deaths };

            _objectSequence[0] = headerScore.gameObject;
            _objectSequence[1] = lblScore.gameObject;
            _objectSequence[2] = headerShots.gameObject;
            _objectSequence[3] = lblShots.gameObject;
            _objectSequence[4] = headerKills.gameObject;
            _objectSequence[5] = lblKills.gameObject;
            _objectSequence[6] = headerDeaths.gameObject;
            _objectSequence[7] = lblDeaths.gameObject;
        }

        //Hide the renderer
        for (int i = 0; i < _objectSequence.Length; i++)
        {
            // Hides the whole sequence, including objects Start already hid, before the first one
            // is revealed.
            _objectSequence[i].renderer.enabled = false;
        }
        
        // Prepares element 0 at full slam scale and zero alpha. Update takes over once the pause
        // runs out.
        SetNextSlammer(_objectSequence[0]);
    }

    IEnumerator SetWorkshopPicture(CommunityItem workshopItem)
    {
        string path = workshopItem.loadingRoot + "HUD.png";
        WWW www = new WWW("file://" + path);
        while(!www.isDone)
        {
            yield return null;
        }
        _workshopSprite.gameObject.SetActive(true);
        PlayerPictureSprite.renderer.enabled = false;
        _workshopSprite.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// Maps heroes 0 to 5 to their portrait sprite names. Any other index returns "NO".
    /// </summary>
    string ProfilePic(int heroIndex)
    {
        switch(heroIndex)
        {
            case(0):
                return ("CHARACTERS_JOHNSTRONG_portrait");
            case(1):
                return ("CHARACTERS_MACMILLON_portrait");
            case(2):
                return ("CHARACTERS_MILLER_portrait");
            case (3):
                return ("CHARACTERS_BIONICCOP_portrait");
            case (4):
                return ("CHARACTERS_CONCHITA_portrait");
            case (5):
                return ("CHARACTERS_HENK_portrait");
            default:
                return ("NO");
                
        }
    }

    /// <summary>
    /// Converts a 0-based rank to an ordinal sprite name. Rank 3 and every other value, including
    /// negatives, give "4TH".
    /// </summary>
    string Rank(int pos)
    {
        switch
            (pos)
                        {
                            case (0) :
                                return ("1ST");
                            case (1) :
                                return ("2ND");
                                case (2) :
                                return ("3RD");
                                case (3) :
                                return ("4TH");
                            
                            default :
                                return ("4TH");
                        }
    }


    /// <summary>
    /// Makes obj the slam target. It stores the resting scale, then enlarges it by _slamTimer * 100
    /// per axis, which is 40 at the 0.4 base, so a scale of 1 starts at 41. Colours are read first
    /// and written back with alpha 0, so the element is enabled but invisible until Update fades it
    /// in.
    /// </summary>
    void SetNextSlammer(GameObject obj)
    {
        _slamTargetRenderer = obj.renderer;
        _slamTargetTransform = obj.transform;

        baseScale = obj.transform.localScale;

        obj.renderer.enabled = true;

        slamScale = baseScale + (_slamTimer * 100f * Vector3.one);

        _slamTargetTransform.localScale = slamScale;

        GetColour();

        slamColour.a = 0f;
        slamColour2.a = 0f;
        SetColour();
    }

    /// <summary>
    /// Captures the current element's own colours so the fade ends on its designed tint. Final
    /// results hold only TFLabels. In round results, slots 0, 1 and 8 are sprites (index, picture,
    /// cash header) and the rest are two-colour labels. For sprites only slamColour is read;
    /// slamColour2 keeps its previous value and is not written back for them.
    /// </summary>
    void GetColour()
    {
        if (bFinalResult)
        {
            _slamLabel = _objectSequence[_slamIndex].GetComponent<TFLabel>(); 
            slamColour = _slamLabel.ColourA;
            slamColour2 = _slamLabel.ColourB;
        }
        else 
        {
            switch (_slamIndex)
        {
            case 0:
            case 1:
            case 8:
                if (_slamIndex == 1 && heroIndex > 5)
                {
                   slamColour = _workshopSprite.color;
                }
                else
                {
                    _slamSprite = _objectSequence[_slamIndex].GetComponent<tk2dSprite>();
                    slamColour = _slamSprite.color;
                }
                break;

            default:
                _slamLabel = _objectSequence[_slamIndex].GetComponent<TFLabel>();
                slamColour = _slamLabel.ColourA;
                slamColour2 = _slamLabel.ColourB;
                break;
        }
        }
    }

    /// <summary>
    /// Writes the fading colours to the component GetColour last cached, using the same slot rules.
    /// It must therefore follow a GetColour call for the same _slamIndex.
    /// </summary>
    void SetColour()
    {
        if (bFinalResult)
        {
            _slamLabel.SetColour(slamColour, slamColour2, true);
        }
        else
        {
            switch (_slamIndex)
            {
                case 0:
                case 1:
                case 8:
                    if (_slamIndex == 1 && heroIndex > 5)
                    {
                        _workshopSprite.color = slamColour;
                    }else
                    _slamSprite.color = slamColour;
                    break;

                default:
                    _slamLabel.SetColour(slamColour, slamColour2, true);
                    break;
            }
        }
    }

    /// <summary>
    /// Starts the label ticker with this slot's _resultValues entry. Sprite slots 0, 1 and 8 are
    /// skipped, while header labels receive their -1 placeholder.
    /// </summary>
    void SetValueTicker()
    {
        if (bFinalResult)
        {
            _slamLabel.StartTicker(_resultValues[_slamIndex]);
        }
        else
        {
            switch (_slamIndex)
            {
                case 0:
                case 1:
                case 8:
                    break;

                default:
                    _slamLabel.StartTicker(_resultValues[_slamIndex]);
                    break;
            }
        }
    }

    /// <summary>
    /// While bSlamming is set, runs a pause phase that counts _pauseTimer down, then a slam phase
    /// that shrinks the target and fades it in. Both timers fall at three units per real second.
    /// </summary>
    void Update()
    {
        if (bSlamming)
        {
            if (bSlamPause)
            {
                _pauseTimer -= Time.deltaTime * 3f;

                if (_pauseTimer <= 0f)
                    bSlamPause = false;
            }
            else
            {
                _slamTimer -= Time.deltaTime * 3f;

                // Alpha rises only during the last 0.15 units. At 3 * 3 / 0.4 = 22.5 per second
                // over the 0.05 s those units take, alpha gains about 1.1, so the element ends
                // fully opaque.
                if (_slamTimer <= 0.15f)
                {
                    slamColour.a += 3f * Time.deltaTime * 3f / baseSlamTimer;
                    slamColour2.a += 3f * Time.deltaTime * 3f / baseSlamTimer;
                }

                // Clamped to exactly zero so the scale never drops below baseScale and the
                // equality test below fires.
                if (_slamTimer <= 0f)
                    _slamTimer = 0f;

                // Scale shrinks linearly from baseScale + 40 to baseScale as the timer runs out.
                slamScale = baseScale + (_slamTimer * 100f * Vector3.one);


                _slamTargetTransform.localScale = slamScale;
                _slamTargetTransform.renderer.enabled = true;
                SetColour();

                // On landing, this rearms the timer and inserts a 0.06-unit pause (about 0.02 s).
                // It then shakes the camera, plays the slam sound and starts this entry's ticker
                // before advancing _slamIndex, because SetValueTicker reads the index. The
                // sequence stops after the last entry; otherwise the next element is prepared.
                if (_slamTimer == 0f)
                {
                    _slamTimer = baseSlamTimer;
                    bSlamPause = true;
                    _pauseTimer = 0.06f;
                    GameDirector.GameCamera.ScreenShake(0.5f);
                    MasterAudio.PlaySound("badge_slam");
                    SetValueTicker();
                    _slamIndex++;
                    if (_slamIndex == _objectSequence.Length)
                        bSlamming = false;
                    else
                        SetNextSlammer(_objectSequence[_slamIndex]);
                }
            }
        }
    }
}
