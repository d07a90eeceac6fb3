/*
 * Takes the EventSystem's select and deselect callbacks for its object and holds a popup panel and
 * text that can be assigned in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class InputFieldFocusHandler : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    private InputField inputField;

    public GameObject popupPanel;
    public Text popupText;

    void Awake()
    {

    }

    void Start()
    {

    }

    public void OnSelect(BaseEventData eventData)
    {

    }

    public void OnDeselect(BaseEventData eventData)
    {

    }

    private void OnInputChanged(string newText)
    {

    }
}
