using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SelectButtonManager : MonoBehaviour
{
    public SelectBetManager selectBetManager;
    public Button btn;

    public Text betAmountText;
    public int index;
    // Start is called before the first frame update
    void Start()
    {
        // The lambda reads the index field at click time, so an index assigned after Start still
        // applies.
        btn.onClick.AddListener(() => selectButton(index));
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void selectButton(int index)
    {
        SoundManager.instance.PlayClick();
        selectBetManager.selectButton(index);
    }
}
