/*
 * Checks a puzzle's slots against a solution string and plays the win sequence. Start collects the
 * slots and symbols under the parent and sorts the slots into reading order. CheckSequence builds
 * a string from the slot symbols and compares it either in order or as a multiset. On a match,
 * OnPuzzleSolved stops the background audio, fades the slots and starts PlaySequence, which lights
 * each filled slot, fades the win sound and notifies ARController. Clicking the solved panel
 * replays the sequence.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;   
using UnityEngine.Analytics;
public class SymbolPanel : MonoBehaviour, IPointerClickHandler    {

	/// Panel with solution spec to which Slots compare
    public string solution;
    public float playbackDelay;
    public float completeDelay;
    public bool requiresOrder;
    public bool requiresSpaces;

    private Slot[] slots;
    private Symbol[] symbols;
	private AudioSource audioSource;
	private PuzzleAudioController puzzleAudio;

    private SequenceDispatcher sequenceDispatcher;

    private OrderComparer slotComparer;

    private bool sequencePlaying;
    private bool puzzleActive;

    // Use this for initialization
    void Start () {
        slots = gameObject.transform.parent.gameObject.GetComponentsInChildren<Slot>();
        symbols = gameObject.transform.parent.gameObject.GetComponentsInChildren<Symbol>();
		audioSource = this.GetComponent<AudioSource>();
		puzzleAudio = GameObject.FindObjectOfType<PuzzleAudioController> ();

        slotComparer = new OrderComparer();
        // Sorting makes slot index follow position, top row first and then left to right, so the
        // string built in CheckSequence reads in that order.
        System.Array.Sort<Slot>(slots, slotComparer);

        sequenceDispatcher = FindObjectOfType<SequenceDispatcher>();

        sequencePlaying = false;
        puzzleActive = true;
    }

    public void CheckSequence()
    {
        string current = string.Empty;
        bool match = false;

        for (int i = 0; i < slots.Length; ++i)
        {
            char symbol = slots[i].GetSymbol();

            // A '\0' marks an empty slot. It is dropped unless requiresSpaces is set, in which
            // case it becomes a space, so gaps must line up with spaces in the solution.
            if (symbol != '\0')
            {
                current += symbol;
            } else
            {
                
                if (requiresSpaces)
                {
                    current += ' ';
                }
            }    
        }

        if (requiresOrder)
        {
            if (current == solution)
            {
                match = true;
            }
        } else
        {
            // In unordered mode, markers lets each solution character be claimed only once. For
            // example, current "BAA" matches solution "ABA", but "AAB" against "ABB" fails at the
            // second A.
            if (current.Length == solution.Length)
            {
                bool[] markers = new bool[solution.Length];

                match = true;

                for (int i = 0; i < solution.Length; ++i)
                {
                    bool found = false;
                    for (int j = 0; j < solution.Length; ++j)
                    {
                        if (!markers[j] && current[i] == solution[j])
                        {
                            markers[j] = true;
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        match = false;
                        break;
                    }
                }
            }
        }


        if (match)
        {
            OnPuzzleSolved();
        }
    }

    void OnPuzzleSolved()
    {
		puzzleAudio.StopPlaying ();
		audioSource.volume = 1;
		audioSource.Play();

        for (int i = 0; i < slots.Length; ++i)
        {
            slots[i].StartFadeOut();
            
        }

        for (int i = 0; i < symbols.Length; ++i)
        {
            if (!symbols[i].IsPlaced())
            {
                symbols[i].SymbolDeactivate();
            }
        }

        BackButton back = gameObject.transform.parent.gameObject.GetComponentInChildren<BackButton>();
        back.ButtonDisable();

        // These flags stop OnPointerClick from starting a second run while this one plays, and
        // mark the puzzle as no longer active.
        StartCoroutine("PlaySequence");
        sequencePlaying = true;
        puzzleActive = false;
    }

    IEnumerator PlaySequence()
    {
        int i = 0; 
        while (i < slots.Length)
        {
            if (slots[i].GetSymbol() != '\0')
            {
                slots[i].SymbolActivate();
                // Empty slots are skipped without any delay, so only filled slots space out the
                // playback.
                yield return new WaitForSeconds(playbackDelay);
            } 
            ++i;
        }

		yield return new WaitForSeconds (1.5f);

		float volume = 1;
		// Fades the solve sound from 1 to 0 over about 0.5 seconds, one step per frame.
		while (volume > 0) {
			volume -= Time.deltaTime / 0.5f;
			audioSource.volume = Mathf.Max (volume, 0);
			yield return null;
		}
		audioSource.volume = 0;


		// Completion is reported only when an ARController exists. Clearing sequencePlaying
		// afterwards lets a later click replay the sequence.
		if (ARController.Instance != null) {
			ARController.Instance.PuzzleCompleted();
		}
		sequencePlaying = false;
    }
	// Update is called once per frame
	void Update () {
	}

    public bool IsPuzzleActive()
    {
        return puzzleActive;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // The sequence replays only once the puzzle is solved and no playback is running.
        if (!sequencePlaying && !puzzleActive)
        {
            StartCoroutine("PlaySequence");
            sequencePlaying = true;
        }
    }

    public class OrderComparer : IComparer<Slot>
    {
        public OrderComparer()
        {
            
        }

        public int Compare(Slot x, Slot y)
        {
            // Higher y sorts first. The y difference times 5 is truncated, so slots within 0.2
            // units in y count as one row and fall back to x ascending; for example, y values of
            // 1.1 and 1.0 give 0.
            int result = -(int)((x.gameObject.transform.position.y - y.gameObject.transform.position.y) * 5);
            if (result != 0)
            {
                return result;
            } else
            {
                return (int)((x.gameObject.transform.position.x - y.gameObject.transform.position.x) * 100);
            }
        }
    }
}
