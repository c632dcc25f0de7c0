/*
 * A clickable sprite that calls ARController.Instance.BackToMap, until ButtonDisable makes it
 * ignore clicks and fades it out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;


public class BackButton : MonoBehaviour, IPointerClickHandler
{
    private SpriteRenderer spriteRenderer;
    private bool isActive;

    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        isActive = true;
    }

    void Update()
    {
    }


    IEnumerator FadeOut()
    {
        // Ten steps from alpha 1.0 down to 0.1, 0.02 s apart (about 0.2 s), then the renderer is
        // disabled.
        for (int i = 0; i < 10; i++)
        {
            float newAlpha = (10 - i) * 0.1f;
            Color color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, newAlpha);
            spriteRenderer.color = color;
            yield return new WaitForSeconds(0.02f);
        }
        spriteRenderer.enabled = false;
    }

    public void ButtonDisable()
    {
        isActive = false;
        StartCoroutine("FadeOut");
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (isActive && ARController.Instance != null )
        {
            ARController.Instance.BackToMap();
        }
    }
}
