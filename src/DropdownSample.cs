/*
 * Shows the values of two dropdowns in a label when a button is clicked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public class DropdownSample : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI text;

    [SerializeField]
    TMP_Dropdown dropdownWithoutPlaceholder;

    [SerializeField]
    TMP_Dropdown dropdownWithPlaceholder;

    public void OnButtonClick()
    {
        // Only the placeholder dropdown is checked for -1 before both values are printed.
        text.text = dropdownWithPlaceholder.value > -1 ? ("Selected values:\n" + dropdownWithoutPlaceholder.value + " - " + dropdownWithPlaceholder.value) : "Error: Please make a selection";
    }
}
