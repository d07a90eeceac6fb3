/*
 * Runs a ten-number betting wheel. Each tap on a bet button adds the shared bet text to that
 * number's stake, kept as one BetData per number, and refreshes the button sprite and labels. Spin
 * converts a preset landing number into the wheel's clockwise step, forces a stop there and runs
 * the spin coroutine. Take adds the session money to the "money" PlayerPrefs value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// A bidNumber of -1 marks a bet with no number chosen.
/// </summary>
[System.Serializable]
public class BetData
{
    public int bidNumber;
    public int amount;
    // Constructor inside BetData
    public BetData()
    {
        bidNumber = -1;
        amount = 0;
    }
}
public class WheelManager : MonoBehaviour
{
    private SpinWheel wheel = new SpinWheel(10);
    public GameObject wheelObject, pointer;
    private int money;
    public Text curruntCoins;
    public List<Text> betAmountText = new List<Text>();
    public float wheelOffset = 18;
    public List<Button> BetButtons = new List<Button>();
    public int wheelResulVal = -1;
    public float wheelSpinDuration = 4;
    public BetData betData = new BetData();
    public List<BetData> betDatas = new List<BetData>();
    public Sprite GreenBtn,YellowBtn;
    public Text totleBetAmountText;
    #region Script Methods

    void Start()
    {
        UpdateText();
        wheel.setWheel(wheelObject);
        wheel.wheelOffset = wheelOffset;
        wheel.AddCallback((int clockwiseIndex) =>
        {
            // Inverts the clockwise step back to the landed number, e.g. step 7 gives (10 - 7) %
            // 10 = 3, and step 0 gives 0 rather than 10.
            int result = (10 - clockwiseIndex) % 10;
            Debug.Log("Wheel Result = " + result);
        });
    }
    

    public void ResetAllButtonColor()
    {
        for (int i = 0; i < BetButtons.Count; i++)
        {
            BetButtons[i].image.sprite = YellowBtn;
            betAmountText[i].text = "0";
        }
        totleBetAmountText.text = "0";
    }

    public void SelectBETNum(int i)
    {
        // The first selection after the previous-bid button was showing swaps it for the OK
        // button.
        if(PlayManager.instance.previousBidButton.gameObject.activeSelf)
        {
            PlayManager.instance.betOkButton.gameObject.SetActive(true);
            PlayManager.instance.previousBidButton.gameObject.SetActive(false);
        }
        SoundManager.instance.PlayClick();
        // Each tap adds the bet text to the slot's stake, e.g. 10 over a label of 20 gives 30;
        // int.Parse throws if either label is not a whole number.
        int totalBetAmount = int.Parse(PlayManager.instance.BetText.text.Trim())+int.Parse(betAmountText[i].text.Trim());
        betAmountText[i].text = totalBetAmount.ToString();
        // Search if bidNumber already exists
        BetData existingBet = betDatas.Find(x => x.bidNumber == i);
        BetButtons[i].image.sprite = GreenBtn;
        if (existingBet != null)
        {
            existingBet.amount = totalBetAmount; // update amount
            Debug.Log("Updated BetData for index: " + i);
        }
        else
        {
            BetData newBet = new BetData();
            newBet.bidNumber = i;
            newBet.amount = totalBetAmount;
            betDatas.Add(newBet);
            Debug.Log("Added new BetData for index: " + i);
        }
        totleBetAmountText.text = GetTotalBetAmount().ToString();
    }
    public int GetTotalBetAmount()
    {
        int total = 0;
        foreach (var bet in betDatas)
        {
            total += bet.amount;
        }
        return total;
    }


    //--------------------- UI Updates Methods -------------------------------

    public void UpdateText()
    {
        curruntCoins.text = money.ToString();
    }


    //----------------------- Control Events Methods --------------------------

    public void Spin()
    {
        // The value is cleared before the range check, so a preset number drives at most one spin
        // and an out-of-range one is discarded.
        if (wheelResulVal >=0)
        {
            int index = wheelResulVal;
            wheelResulVal = -1;

            if (index < 0 || index > 9)
            {
                Debug.LogError("Index must be 0–9!");
                return;
            }
            // Index 3 becomes step (10 - 3) % 10 = 7, which the Start callback turns back into 3.
            Debug.Log("wheelIndex = " + index);

            // Convert landing index to wheel's step direction
            int forceClock = (10 - index) % 10;

            // Force the wheel to stop here
            wheel.ForceStopAt(forceClock);

            // Start the wheel (it will spin and stop at forceClock)
            StartCoroutine(wheel.StartNewRun(wheelSpinDuration));
        }
    }
    public void Take()
    {
        // GetInt returns 0 for a missing key, so the first Take stores just the session money;
        // money is then zeroed so it isn't added twice.
        int val = PlayerPrefs.GetInt("money");
        val += money;
        PlayerPrefs.SetInt("money", val);
        money = 0;
        UpdateText();
    }
    #endregion
}
