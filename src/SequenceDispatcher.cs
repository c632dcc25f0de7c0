/*
 * Routes a symbol character to every SequenceListener registered for it. Matching entries are
 * called in registration order, and a listener added twice for the same symbol is called twice.
 */
using UnityEngine;
using System.Collections;

abstract public class SequenceListener : MonoBehaviour {
    /// <summary>
    /// Subclasses react to a symbol routed by SequenceDispatcher.
    /// </summary>
    public abstract void sequenceAction(char symbol);

    void Start () {

    }

    void Update () {

    }
}

public class SequenceDispatcher : MonoBehaviour {

    private class TableEntry {
        public char symbol;
        public SequenceListener target;

        public TableEntry (char symbol, SequenceListener target) {
            this.symbol = symbol;
            this.target = target;
        }
    }

    private ArrayList listeners;

    public SequenceDispatcher () {
        listeners = new ArrayList();
    }

    /// <summary>
    /// Entries are appended and never removed or deduplicated.
    /// </summary>
    private void addSequenceListener (char symbol, SequenceListener listener) {
        listeners.Add ( new TableEntry ( symbol, listener ) );
    }

    public void sequenceDispatch (char symbol) {
        foreach (TableEntry entry in listeners) {
            if ( entry.symbol == symbol) {
                entry.target.sequenceAction(symbol);
            }
        }
    }

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
