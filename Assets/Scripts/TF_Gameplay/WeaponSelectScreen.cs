/*
 * Coordinates the per-player weapon panels and starts the match once every open panel has locked
 * in. Start enables a panel for each occupied player slot and counts those panels in
 * requiredCount. Panels report locks, unlocks and closes back through ConfirmWeapons,
 * CancelConfirmation and CheckStatus, which adjust confirmedCount and requiredCount. When the two
 * counts match, a ConfirmProceed press starts a two second countdown; when it ends, the choices
 * are written to CentralHQ and the game director is told.
 */
using Rewired;
using UnityEngine;

public class WeaponSelectScreen : MonoBehaviour
{
    private WeaponSelectPanel panelPrefab;
    private bool bLaunched;
    private bool bCountdown;
    private float _countdownTimer;
    public TFLabel _weaponSelectStatusQuo;
    /// <summary>
    /// Number of panels currently locked in; compared with requiredCount to decide whether the
    /// countdown may start.
    /// </summary>
    private int confirmedCount;
    public WeaponSelectPanel[] _panels;
    /// <summary>
    /// Number of panels still open. It drops as players close their panels, so the rest need not
    /// wait for them. Example: with three players, if one closes, this becomes 2, and two locks
    /// then allow the countdown.
    /// </summary>
    private int requiredCount;
    private string countdownText;

    private void Start()
    {
        for (int i = 0; i < 4; i++)
        {
            if (GameDirector.PlayerList[i] != null)
            {
                _panels[i].EnableWeaponPanel(i, this);
                requiredCount++;
            }
        }
        SetStatus(340);
        countdownText = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 330);
    }

    public void ConfirmWeapons(int input)
    {
        confirmedCount++;
        if (confirmedCount == requiredCount)
        {
            for (int i = 0; i < 4; i++)
            {
                if (_panels[i].IsEnabled)
                    _panels[i].EnableStart();
            }
            SetStatus(270);
        }
    }

    public void CheckStatus()
    {
        requiredCount--;
        bool bAllPanelsClosed = true;
        for (int i = 0; i < 4; i++)
        {
            if (_panels[i].IsEnabled)
                bAllPanelsClosed = false;
        }
        if (bAllPanelsClosed)
        {
            MasterAudio.PlaySound("menu_cancel", 1f);
            Application.LoadLevel("MainMenu");
        }
    }

    /// <summary>
    /// Called when a locked-in player backs out. It stops any running countdown so the match cannot
    /// start without that player.
    /// </summary>
    public void CancelConfirmation(int input)
    {
        confirmedCount--;
        bCountdown = false;
        for (int i = 0; i < 4; i++)
        {
            if (_panels[i].IsEnabled && i != input)
                _panels[i].DisableStart();
        }
        SetStatus(200);
    }

    /// <summary>
    /// message is a key in the Menu language category, not the text itself.
    /// </summary>
    private void SetStatus(int message)
    {
        _weaponSelectStatusQuo.SetText(GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, message), true, 1f);
    }

    /// <summary>
    /// Item ids per player slot, in columns A, B and thrown; slots whose panel is closed stay 0.
    /// </summary>
    private int[,] BuildWeaponChoices()
    {
        int[,] result = new int[4, 3];
        for (int i = 0; i < 4; i++)
        {
            if (_panels[i].IsEnabled)
            {
                result[i, 0] = _panels[i].WeaponA;
                result[i, 1] = _panels[i].WeaponB;
                result[i, 2] = _panels[i].WeaponT;
            }
        }
        return result;
    }

    /// <summary>
    /// Same layout, but holding list positions; EnableWeaponPanel reads columns A and B back as the
    /// starting picks next time.
    /// </summary>
    private int[,] RawWeaponChoices()
    {
        int[,] result = new int[4, 3];
        for (int i = 0; i < 4; i++)
        {
            if (_panels[i].IsEnabled)
            {
                result[i, 0] = _panels[i].WeaponARaw;
                result[i, 1] = _panels[i].WeaponBRaw;
                result[i, 2] = _panels[i].WeaponTRaw;
            }
        }
        return result;
    }

    private EJoinState[] GetStates()
    {
        EJoinState[] states = new EJoinState[4];
        for (int i = 0; i < 4; i++)
        {
            if (_panels[i].IsEnabled)
                states[i] = EJoinState.LockedIn;
            else
                states[i] = EJoinState.Inactive;
        }
        return states;
    }

    private void Update()
    {
        if (!this.bCountdown && this.confirmedCount == this.requiredCount)
        {
            for (int i = 0; i < 4; i++)
            {
                if (CentralHQ.SystemInput.GetButtonDown("ConfirmProceed"))
                {
                    this.bCountdown = true;
                    this._countdownTimer = 2f;
                    MasterAudio.PlaySound("menu_start", 1f);
                    break;
                }
            }
        }
        if (this.bCountdown)
        {
            this._countdownTimer -= Time.deltaTime;
            this._weaponSelectStatusQuo.SetText(this.countdownText + " " + this._countdownTimer.ToString("0.00") + "s", true, 1f);
            // bLaunched makes the hand-off run only once, even though the countdown keeps ticking
            // and updating the text afterwards.
            if (!this.bLaunched && this._countdownTimer <= 0f)
            {
                this.bLaunched = true;
                CentralHQ.JoinStates = GetStates();
                CentralHQ.WeaponChoices = BuildWeaponChoices();
                CentralHQ.WeaponRawChoices = RawWeaponChoices();
                GameDirector.instance.WeaponChoicesConfirmed();
            }
        }
    }
}
