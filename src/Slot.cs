/*
 * Keeps an optional Symbol reference, passes activate and deactivate calls to it, reports its
 * character (or '\0' when empty) and can fade its own sprite out. The sprite renderer is only
 * fetched in Start, so StartFadeOut called before Start would fail.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Slot : MonoBehaviour
{
    private Symbol symbol;
    private SpriteRenderer spriteRenderer;

    // Start is called before the first frame update
    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void SymbolActivate() {
        if (symbol) {
            symbol.SymbolActivate();
        }
    }

    public void SymbolDeactivate() {
        if (symbol) {
            symbol.SymbolDeactivate();
        }
    }

    public bool HasSymbol() {
        return symbol != null;
    }

    public void SetSymbol(Symbol s) {
        symbol = s;
    }

    public void RemoveSymbol() {
        symbol = null;
    }

    public char GetSymbol() {
        if (symbol) {
            return symbol.symbol;
        } else {
            return '\0';
        }
    }

    IEnumerator FadeOutCoroutine()
    {

        // Ten steps with alpha 1.0, 0.9, down to 0.1, each held 0.05 seconds (about half a second
        // in all), then the renderer is disabled instead of reaching alpha 0.
        for (int i = 0; i < 10; i++)
        {
            float newAlpha = (10 - i) * 0.1f;
            spriteRenderer.color = new Color(spriteRenderer.color.r,
                spriteRenderer.color.g, spriteRenderer.color.b, newAlpha);
            yield return new WaitForSeconds(.05f);
        }
        spriteRenderer.enabled = false;
    }

    public void StartFadeOut() {
        // The coroutine is started by its name string, so renaming the method breaks this call.
        StartCoroutine("FadeOutCoroutine");
    }
}
