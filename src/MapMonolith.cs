using UnityEngine;
using UnityEngine.UI;

public class MapMonolith : MonoBehaviour
{
    RectTransform rectTransform;
    public Sprite solvedSprite;
    public GameObject sonar;

    // Start is called before the first frame update
    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update()
    {
        //To keep the rotaion from following the rotaion of the player
        rectTransform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// Needs an Image and an Animator on this object and an assigned sonar, or it throws.
    /// </summary>
    public void Solve() {
        GetComponent<Image>().sprite = solvedSprite;
        GetComponent<Animator>().enabled = false;
        sonar.SetActive(false);
    }
}
