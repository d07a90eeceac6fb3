/*
 * Plain shapes for JsonUtility to fill from a winning-balance reply: coin counts plus a success
 * flag and a message.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class WinningBalanceData
{
    public int coins;
    public int pendingWinningCoins;
    public int totalBalance;
}

[System.Serializable]
public class WinningBalanceResponse
{
    public bool success;
    public string message;
    public WinningBalanceData data;
}
