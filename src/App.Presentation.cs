/*
 * Drains the queued server snapshots one at a time inside a coroutine. Before each snapshot is
 * applied, it plays the animations that state change implies: board movement, player losses and
 * asset transfers. These only play when the incoming room has the same id as the current room. The
 * presenting flag is set for the whole drain and cleared in finally.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Jaltador
{
    public sealed partial class App : MonoBehaviour
    {
        IEnumerator PresentSnapshots()
        {
            presenting = true;
            try
            {
                // Count is rechecked on every pass, so snapshots queued during an animation are
                // shown in the same run.
                while (snapshots.Count > 0)
                {
                    var snapshot = snapshots[0];
                    snapshots.RemoveAt(0);

                    var nextRoom = snapshot["room"] as JObject;
                    // A first snapshot or a switch to another room skips all animation and is
                    // applied directly.
                    if (room != null && nextRoom != null && S(room, "id") == S(nextRoom, "id"))
                    {
                        // A changed rollSequence marks a new roll. Movement uses the snapshot's
                        // board, or the current board when the snapshot has none.
                        if (boardView && I(nextRoom, "rollSequence") != I(room, "rollSequence"))
                        {
                            CloseModal();
                            boardView.PresentMovement(nextRoom, snapshot["board"] as JArray ?? board);
                            while (boardView && boardView.IsAnimating)
                                yield return null;
                        }

                        var previousPlayers = room["players"] as JArray;
                        var nextPlayers = nextRoom["players"] as JArray;
                        if (previousPlayers != null && nextPlayers != null)
                        {
                            // Selects players who are lost now but were not lost before, so each
                            // loss animates only once.
                            foreach (var loser in nextPlayers.Where(player => S(player, "status") == "lost" && previousPlayers.Any(before => S(before, "id") == S(player, "id") && S(before, "status") != "lost")))
                            {
                                // The card index comes from the previous player order.
                                int loserIndex = previousPlayers.ToList().FindIndex(player => S(player, "id") == S(loser, "id"));
                                var card = page.Find($"Player card {loserIndex}") as RectTransform;
                                // Passes 1 when creditorId is empty and 2 otherwise.
                                if (card)
                                    yield return LossAnimation(card, S(loser, "creditorId") == "" ? 1 : 2);

                                if (S(loser, "creditorId") != "")
                                    yield return TransferAssets(loser, previousPlayers);
                            }
                        }
                    }

                    if (boardView)
                        boardView.CommitPresentation();

                    // The board view is committed before the snapshot becomes current state.
                    ApplyCore(snapshot);
                    // Waits one frame between snapshots.
                    yield return null;
                }
            }
            finally
            {
                presenting = false;
            }
        }
    }
}
