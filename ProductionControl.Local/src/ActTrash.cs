/*
 * Moves acts between the live list and the deleted-acts list in AppState, and saves each move with
 * Store.Save. If saving throws, the in-memory change is undone so memory and disk stay in step.
 * Deleted acts form a stack: RestoreLast takes back the most recently deleted act and puts it at
 * the top of the list.
 */
using System;
using System.Collections.Generic;

namespace ProductionControl.Local {
    public static class ActTrash {
        public static void Delete(AppState state, Act act) {
            int index = state.Acts.IndexOf(act);
            if (index < 0) throw new InvalidOperationException("Акт уже удалён.");
            ActNumbering.Remember(state);
            if (state.DeletedActs == null) state.DeletedActs = new List<Act>();
            state.DeletedActs.Add(act);
            state.Acts.RemoveAt(index);
            try { Store.Save(state); }
            catch {
                // Reinserting at the remembered index puts the act back in its original position
                // before the error is rethrown.
                state.Acts.Insert(index, act);
                state.DeletedActs.Remove(act);
                throw;
            }
        }

        public static Act RestoreLast(AppState state) {
            if (state.DeletedActs == null || state.DeletedActs.Count == 0) return null;
            int last = state.DeletedActs.Count - 1;
            Act act = state.DeletedActs[last];
            state.DeletedActs.RemoveAt(last);
            state.Acts.Insert(0, act);
            try { Store.Save(state); return act; }
            catch {
                state.Acts.Remove(act);
                state.DeletedActs.Add(act);
                throw;
            }
        }
    }
}
