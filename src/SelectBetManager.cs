using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Bet-size picker that builds one button per betAmount entry and persists betValue under
/// "CurrentBetAmount". betAmount must be sorted ascending, because the steppers treat the first
/// entry as the minimum, the last as the maximum, and move to neighbouring entries.
/// </summary>
public class SelectBetManager : MonoBehaviour
{
    public Text betLabel;
    internal int betValue;

    public int[] betAmount;

    public List<Button> betButtons = new List<Button>();

    public WheelManager wheelManager;
    public PlayManager playManager;
    public Text errorText;
    public Sprite greenBtn;
    public Sprite yellowBtn;

    public Button selectBetButton;
    public Transform buttonParent;

    void Start()
    {
        for (int i = 0; i < betAmount.Length; i++)
        {
            var newBtn=Instantiate(selectBetButton, buttonParent);
            newBtn.GetComponent<SelectButtonManager>().selectBetManager = this;
            newBtn.GetComponent<SelectButtonManager>().index = i;
            newBtn.GetComponent<SelectButtonManager>().betAmountText.text = betAmount[i].ToString();
            betButtons.Add(newBtn);
        }
        // Restore last bet value
        betValue = PlayerPrefs.GetInt("CurrentBetAmount", 1);
        // The default of 1 need not be in betAmount, and no button is highlighted for a restored
        // value.
        UpdateBetLabel();
    }

    internal void UpdateBetLabel()
    {
        PlayerPrefs.SetInt("CurrentBetAmount", betValue);
        betLabel.text = betValue.ToString();
    }

    private void OnEnable()
    {
        errorText.text = "";
    }

    /// <summary>
    /// The index is into both betAmount and betButtons, which Start fills one-to-one.
    /// </summary>
    public void selectButton(int index)
    {
        Debug.Log("Selected Button Index: " + index);

        betValue = betAmount[index];

        UpdateBetLabel();

        for (int i = 0; i < betButtons.Count; i++)
        {
            betButtons[i].GetComponent<Image>().sprite = yellowBtn;
        }
        betButtons[index].GetComponent<Image>().sprite = greenBtn;
    }

    // ------------------ Button Events ------------------ //
    public void IncreaseBet()
    {
        SoundManager.instance.PlayClick();

        int minAmount = betAmount[0];
        int maxAmount = betAmount[betAmount.Length - 1];

        // Agar betValue array ke min se chhota hai toh set to min
        if (betValue < minAmount)
        {
            betValue = minAmount;
            UpdateBetLabel();
            return;
        }

        // Next value dhundo
        for (int i = 0; i < betAmount.Length; i++)
        {
            // Only exact matches step up. A value between two entries falls through to the
            // maximum: with {10, 50, 100}, a value of 30 becomes 100.
            if (betValue == betAmount[i])
            {
                if (i < betAmount.Length - 1) // agar next exist karta hai
                {
                    selectButton(i + 1);
                    betValue = betAmount[i + 1];
                }
                else
                {
                    // Already last value pe hai, to set max
                    betValue = maxAmount;
                }
                betValue = Mathf.Min(betValue, maxAmount);
                UpdateBetLabel();
                return;
            }
        }

        // Agar betValue array me kahi nahi hai, to clamp to max
        betValue = maxAmount;
        UpdateBetLabel();
    }
    
    
    /// <summary>
    /// Unlike IncreaseBet, a value above the minimum that is not in betAmount is left unchanged.
    /// </summary>
    public void DecreaseBet()
    {
        SoundManager.instance.PlayClick();

        int minAmount = betAmount[0];

        // Agar betValue min se chhota hai toh clamp to min
        if (betValue <= minAmount)
        {
            betValue = minAmount;
            UpdateBetLabel();
            return;
        }

        // Previous value dhundo
        for (int i = 0; i < betAmount.Length; i++)
        {
            if (betValue == betAmount[i])
            {
                if (i > 0) // agar previous exist karta hai
                {
                    selectButton(i - 1);
                    betValue = Mathf.Max(betAmount[i - 1], minAmount);
                }
                else
                {
                    // Already first value pe hai, to set min
                    betValue = minAmount;
                }
                UpdateBetLabel();
                return;
            }
        }
    }

    public void OK()
    {
        SoundManager.instance.PlayClick();
        // A zero or negative value leaves the previous bet text unchanged.
        if (betValue > 0)
        {
            playManager.BetText.text = betValue.ToString();
        }
        gameObject.SetActive(false);
        errorText.text = "";
    }
}
