/*
 * A draggable puzzle piece that snaps into Slot objects. Pressing it lifts it: it scales up 1.2
 * times, moves 2 units along -z, shows its border and records the grab offset, and Update then
 * follows the pointer. Releasing it snaps it to the nearest free slot within 1 world unit,
 * restores its scale and depth, and asks the sibling SymbolPanel to check the sequence. Both
 * pointer handlers do nothing while the panel reports the puzzle as inactive. SymbolActivate and
 * SymbolDeactivate fade in the active sprite or hide the piece.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;


    public class Symbol : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        const float SLOT_MARGIN = 1;
				const float Z_SELECTED = 2;
				const float Z_PLACED = 0.4f;

        public char symbol;
        public Sprite defaultSprite;
        public Sprite activeSprite;
        private SpriteRenderer spriteRenderer;

        bool isDragged;

        new Camera camera;
        /// <summary>
        /// Offset from the piece's centre to the point where it was grabbed, so dragging does not
        /// snap the centre to the pointer.
        /// </summary>
        Vector3 anchor;

        Slot[] slots;
        Slot assignedSlot;
        SymbolPanel symbolPanel;

        SpriteRenderer border;
				AudioSource audioSource;

				float origScale;

        void Start()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
            audioSource = GetComponent<AudioSource>();
            spriteRenderer.sprite = defaultSprite;

            isDragged = false;

            // Uses the first camera found, not necessarily the main one.
            camera = FindObjectOfType<Camera>();

            // Slots are collected once, so slots created after Start are never considered.
            slots = FindObjectsOfType<Slot>();

            // Searched among the parent's children, which include this piece's siblings.
            symbolPanel = transform.parent.gameObject.GetComponentInChildren<SymbolPanel>();
            
            origScale = transform.localScale.x;

            // GetComponentsInChildren also returns this object's own renderer, hence the check; if
            // several other renderers exist, the last one becomes the border.
            var spritesInChildren = this.GetComponentsInChildren<SpriteRenderer>();
            foreach (SpriteRenderer sprite in spritesInChildren)
            {
                if (sprite != spriteRenderer)
                {
                    border = sprite;
                }
            }
        }

        void Update()
        {
            if (isDragged)
            {
                // Keeps the current depth and subtracts the grab offset.
                var pos = camera.ScreenToWorldPoint(Input.mousePosition);
                pos.z = transform.position.z;
                transform.position = pos - anchor;
            }
        }

        public bool IsPlaced()
        {
            return assignedSlot != null;
        }

        IEnumerator FadeOut()
        {
            for (int i = 0; i < 10; i++)
            {
                // Ten steps from alpha 1.0 to 0.1, 0.02 s apart; the border takes the piece's own
                // colour each step, then both renderers are disabled.
                float newAlpha = (10 - i) * 0.1f;
                Color color = new Color( spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, newAlpha );
                spriteRenderer.color = color;
                border.color = color;
                yield return new WaitForSeconds(0.02f);
            }
            spriteRenderer.enabled = false;
            border.enabled = false;
        }

        public void SymbolDeactivate()
        {
            StartCoroutine("FadeOut");
        }

        // Changing sprites with fade beforehand wasn't the way to go
        IEnumerator CrossFade()
        {
            // Over about 0.5 s, the piece fades out while the border, now showing activeSprite,
            // fades in; the piece then takes activeSprite at full opacity and the border is
            // hidden.
            for (int i = 0; i < 10; i++)
            {
                float newAlpha = (10 - i) * 0.1f;
                spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, newAlpha);
                border.color = new Color(border.color.r, border.color.g, border.color.b, 1f - newAlpha);
                yield return new WaitForSeconds(0.05f);
            }
            spriteRenderer.sprite = activeSprite;
            spriteRenderer.color = Color.white;
            border.enabled = false;
        }

        public void SymbolActivate()
        {
        	  // Moves the border in front of the piece and makes it transparent before the
        	  // cross-fade starts.
        	  border.transform.localPosition = new Vector3 ( 0, 0, -Z_SELECTED );
            border.color = new Color(1, 1, 1, 0);
            border.sprite = activeSprite;
            border.enabled = true;
            
            StartCoroutine("CrossFade");
        }


        public void OnPointerDown(PointerEventData eventData)
        {
        		if ( !symbolPanel.IsPuzzleActive () )
        				return;
        	var pos = camera.ScreenToWorldPoint(Input.mousePosition);
            pos.z = transform.position.z;
            // Measured at the current depth so the offset is purely in-plane.
            anchor = pos - transform.position;


            // A placed piece frees its slot and steps back from the placed depth. Example: a loose
            // piece at z0 sits at z0+0.4 when placed, and pressing it returns it to z0 and then
            // z0-2.
            if (assignedSlot)
            {
                assignedSlot.RemoveSymbol();
                transform.position = new Vector3 ( transform.position.x, transform.position.y, transform.position.z - Z_PLACED );
                assignedSlot = null;
            }
           
        		float scale = origScale * 1.2f;
            transform.localScale = new Vector3 ( scale, scale, 1 );
            transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z - Z_SELECTED);

            border.enabled = true;
            isDragged = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
        		if ( !symbolPanel.IsPuzzleActive () )
        				return;
            isDragged = false;

            Slot closestSlot = null;
            float closestDistance = float.MaxValue;

            for (int i = 0; i < slots.Length; i++)
            {
                // Cast to Vector2, so only the in-plane distance counts.
                var vector = (Vector2)(slots[i].transform.position - transform.position);
                float magnitude = vector.magnitude;
                // Keeps the nearest free slot within SLOT_MARGIN; on a tie, the first slot found
                // wins.
                if (magnitude < SLOT_MARGIN && !slots[i].HasSymbol() && magnitude < closestDistance)
                {
                    closestDistance = magnitude;
                    closestSlot = slots[i];
                }
            }

            if (closestSlot)
            {
                closestSlot.SetSymbol(this);
                assignedSlot = closestSlot;
                // Snaps to the slot and pushes the piece 0.4 deeper. Together with the +2 below, a
                // piece lifted at z0-2 ends at z0+0.4.
                transform.position = new Vector3 ( closestSlot.transform.position.x, closestSlot.transform.position.y, transform.position.z + Z_PLACED );
                
                border.enabled = false;
         	  }

            // Plays whether or not the piece snapped.
            audioSource.Play();
            
            transform.localScale = new Vector3 ( origScale, origScale, 1);
      		transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z + Z_SELECTED);

            // Called after every release, placed or not, once scale and depth are restored.
            symbolPanel.CheckSequence();
        }
    }
