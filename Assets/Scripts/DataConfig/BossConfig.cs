/*
 * Holds a boss definition (name, base health and speed, and an ordered list of phases) and edits
 * and serializes it. The editing methods keep each phase's PhaseIndex equal to its list position
 * plus one. ExportBossConfig writes a list of text lines: the bracketed name, the base stats as
 * key=value lines, then each phase's own lines. ImportBossConfig reads such lines back and tracks
 * the most recently opened phase, so that later key lines and attack lines apply to it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public class BossConfig
{
    public string BossName;
    public float BaseSpeed = 2.0f;
    public List<BossPhase> BossPhases = null;
    public int BaseHealth;
    public int EditorActivePhase;
    //New Boss
    public BossConfig()
    {
        BossPhases = new List<BossPhase>();
        BossName = "New Boss";
    }

    /// <summary>
    /// Appends a phase whose PhaseIndex is one past the current count, so a list of three phases
    /// gains one numbered 4.
    /// </summary>
    public void AddBossPhase()
    {
        //Default Values for Each property
        BossPhases.Add(new BossPhase()
                       {
            PhaseIndex = BossPhases.Count + 1 ,
            PhaseReferenceName = "New Phase",
        });
    }

    /// <summary>
    /// Removes by zero-based list position, then renumbers only the phases that shifted down. For
    /// example, removing position 1 from four phases gives the former positions 2 and 3 the
    /// PhaseIndex values 2 and 3. A position outside the list throws from RemoveAt.
    /// </summary>
    public void RemoveBossPhase(int phaseIndex)
    {
        BossPhases.RemoveAt(phaseIndex);
        for(int i = phaseIndex; i < BossPhases.Count; i++)
            BossPhases[i].PhaseIndex = i + 1;
    }

    public void DuplicateBossPhase(int phaseParent)
    {
    }

    public void AddBossAttack()
    {

    }

    public void RemoveBossAttack(int attackIndex)
    {
        
    }

    /// <summary>
    /// Swaps the phase at activeIndex with the one above it, together with their PhaseIndex values;
    /// position 0 is left unchanged.
    /// </summary>
    public void MovePhaseUp(int activeIndex)
    {
        if(activeIndex == 0)
            return;

        // Post-decrement means parent keeps the original position while activeIndex becomes the
        // slot above it. For activeIndex 2, parent is 2, the phase at 2 is numbered 2 and the
        // phase at 1 is numbered 3, and then the two slots are exchanged.
        int parent = activeIndex--;
        BossPhase swapPhase = BossPhases[activeIndex];

        BossPhases[parent].PhaseIndex = activeIndex + 1;
        swapPhase.PhaseIndex = parent + 1;

        BossPhases[activeIndex] = BossPhases[parent];
        BossPhases[parent] = swapPhase;
    }

    public void MovePhaseDown(int activeIndex)
    {
        if(activeIndex == BossPhases.Count - 1)
            return;

        // Post-increment means parent keeps the original position while activeIndex becomes the
        // next slot. For 0, the phases at 0 and 1 trade places and end with PhaseIndex 1 and 2.
        int parent = activeIndex++;
        BossPhase swapPhase = BossPhases[activeIndex];

        BossPhases[parent].PhaseIndex = activeIndex + 1;
        swapPhase.PhaseIndex = parent + 1;

        BossPhases[activeIndex] = BossPhases[parent];
        BossPhases[parent] = swapPhase;
    }

    //------------------------------------------------------//

    public List<string> ExportBossConfig()
    {
        //Set Boss Name
        List<string> exportData = new List<string>();
        exportData.Add("[" + BossName + "]");

        //Set Up Basic Values
        exportData.Add("basehealth=" + BaseHealth);
        // Invariant culture keeps '.' as the decimal separator, matching the invariant-culture
        // parse in ImportBossConfig.
        exportData.Add("basespeed=" + BaseSpeed.ToString(CultureInfo.InvariantCulture));

        //Set Up Each Phase
        for(int i = 0; i < BossPhases.Count; i++)
        {
            exportData.AddRange(BossPhases[i].ExportBossPhase());
        }

        return exportData;
    }

    public void ImportBossConfig(List<string> importData)
    {
        // Set by each '<' line; phase keys and '@' attack lines that come before any such line
        // have no phase to apply to.
        BossPhase activePhase = null;
        for(int i = 0; i < importData.Count; i++)
        {
            //The Beginning or End of the Phase
            if(importData[i][0] == '[')
            {
                //Set Boss Name
                BossName = importData[i].Substring(1, importData[i].Length - 2);
            }
            else if(importData[i][0] == '<')
            {
                //Start Phase
                activePhase = new BossPhase();
                // Strips the first and last character, so '<Rage>' names the phase 'Rage'; the new
                // phase is appended after any phases already in the list.
                activePhase.PhaseReferenceName = importData[i].Substring(1, importData[i].Length - 2);
                BossPhases.Add(activePhase);
            }
            else if(importData[i][0] == '@')
            {
                //Add Attack
                activePhase.AddBossAttack(importData[i].Replace("@ATTACK ", string.Empty).Split(','));
            }
            else //Phase Data
            {
                // Keys are matched case-sensitively and unknown keys are ignored; a key line needs
                // an '=' for dataTemp[1] to exist.
                string[] dataTemp = importData[i].Split('=');

                if(dataTemp.Length > 0)
                {
                    switch(dataTemp[0])
                    {
                    case "basespeed":
                        BaseSpeed = float.Parse(dataTemp[1], CultureInfo.InvariantCulture);
                        break;
                    case "basehealth":
                        BaseHealth = int.Parse(dataTemp[1]);
                        break;
                    case "phaseintroanimindex":
                        activePhase.PhaseIntroIndex = int.Parse(dataTemp[1]);
                        break;
                    case "PhaseIntroAnimation":
                        activePhase.PhaseIntroAnimation = dataTemp[1];
                        break;
                    case "phaseindex":
                        activePhase.PhaseIndex = int.Parse(dataTemp[1]);
                        break;
                    case "phasetrigger":
                        activePhase.PhaseTrigger = (EBossPhaseTrigger)(int.Parse(dataTemp[1]));
                        break;
                    case "armour" :
                        activePhase.NewArmourRating = float.Parse(dataTemp[1], CultureInfo.InvariantCulture);
                        break;
                    case "maxspeed":
                        activePhase.NewMaxSpeed = float.Parse(dataTemp[1], CultureInfo.InvariantCulture);
                        break;
                    case "accl":
                        activePhase.NewAcceleration = float.Parse(dataTemp[1], CultureInfo.InvariantCulture);
                        break;
                    case "mass":
                        activePhase.NewMass = float.Parse(dataTemp[1], CultureInfo.InvariantCulture);
                        break;
                    case "triggervalue":
                        activePhase.TriggerValue = float.Parse(dataTemp[1], CultureInfo.InvariantCulture);
                        break;
                    }
                }
            }
        }
    }
}
