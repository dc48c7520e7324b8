/*
 * Static helpers for visibility, colour flashes and networking. A rectangle check tells whether a
 * target is visible around the player. Colour flashes for a mesh renderer's shared material or a
 * UI image run as coroutines on the UIManager instance. Overlapping flashes on the same object
 * share a dictionary entry that counts them, so only the last one to finish restores the colour
 * that was recorded before the first. Networking helpers get a connection's first player, or send
 * a protocol error and disconnect.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace FIX.Zendano
{
	public static class ChanzioUtils
	{
        // 플레이어의 시야 범위 안에 타겟이 들어와 있는지 체크
        static public bool CheckVisibleDistance(Vector3 localPlayerPos, Vector3 targetPos, float visibleRange)
        {
            // 플레이어의 화면 가장자리 타일까지의 거리
            float distanceX = (visibleRange * 1.7777778f) * 1.55f;
            if ((localPlayerPos.x < targetPos.x + distanceX) && (localPlayerPos.x > targetPos.x - distanceX))
            {
                // 플레이어의 화면 가장자리 타일까지의 거리
                float distanceY = visibleRange * 1.55f;
                if ((localPlayerPos.y < targetPos.y + distanceY) && (localPlayerPos.y > targetPos.y - distanceY))
                {
                    return true;
                }
            }

            return false;
        }

        static public void TwinkleMaterialColor(this MeshRenderer renderer, Color color, float duration)
        {
            UIManager.Instance.StartCoroutine(CoTwinkleMaterialColor(renderer, color, duration));
        }
        
        // The colour a material or image had before the first of its overlapping twinkles, and how
        // many of those are running.
        static private readonly Dictionary<Object, (Color origin, int runs)> twinkles = new Dictionary<Object, (Color origin, int runs)>();

        // Returns the colour to restore: the current one, or the one kept by a twinkle still running.
        static private Color BeginTwinkle(Object target, Color current)
        {
            // For a new target, TryGetValue yields runs 0, so the current colour becomes the
            // origin. If flash A starts on white and B starts during A, both keep white; when A
            // ends there is no restore, and when B ends white comes back.
            twinkles.TryGetValue(target, out var running);
            Color origin = running.runs > 0 ? running.origin : current;
            twinkles[target] = (origin, running.runs + 1);
            return origin;
        }

        // True for the last of the overlapping twinkles to end, which restores the colour.
        static private bool EndTwinkle(Object target)
        {
            // The indexer throws when there is no entry, so each EndTwinkle must follow a
            // BeginTwinkle for the same object.
            var running = twinkles[target];
            if (running.runs > 1)
            {
                twinkles[target] = (running.origin, running.runs - 1);
                return false;
            }
            twinkles.Remove(target);
            return true;
        }

        static private IEnumerator CoTwinkleMaterialColor(MeshRenderer renderer, Color color, float duration)
        {
            renderer.gameObject.SetActive(true);
            // The material is shared, so the flash shows on every renderer that uses it, and the
            // count is kept per material, not per renderer.
            Material material = renderer.sharedMaterial;
            Color originColor = BeginTwinkle(material, material.GetColor("_Color"));
            renderer.sharedMaterial.SetColor("_Color", color);
            yield return new WaitForSeconds(duration);
            // The count is ended before the null check, so it stays balanced even if the renderer
            // was destroyed during the wait.
            bool last = EndTwinkle(material);
            if (renderer == null)
                yield break;
            if (last)
            {
                renderer.sharedMaterial.SetColor("_Color", originColor);
                // The renderer is shown for the flash and hidden when the last flash ends.
                renderer.gameObject.SetActive(false);
            }
        }
        
        static public void TwinkleUIColor(Image image, Color color, float duration)
        {
            UIManager.Instance.StartCoroutine(CoTwinkleUIColor(image, color, duration));
        }
        
        static private IEnumerator CoTwinkleUIColor(Image image, Color color, float duration)
        {
            Color originColor = BeginTwinkle(image, image.color);
            image.color = color;
            yield return new WaitForSeconds(duration);
            if (EndTwinkle(image))
                image.color = originColor;
        }

        static public BasePlayer GetAssociatePlayer(NetworkConnection conn)
        {
            // Returns the BasePlayer on the first player controller, or null when the connection
            // has none.
            if (conn.playerControllers.Count > 0)
                return conn.playerControllers[0].gameObject.GetComponent<BasePlayer>();
            else
                return null;
        }

        static public void RaiseProtocolError(this NetworkConnection conn, NetMsg.ProtocolErrorMessage msg)
        {
            conn.Send(NetMsg.ProtocolError, msg);

            // Flushing before disconnecting sends out the queued error message before the
            // connection closes.
            conn.FlushChannels();
            conn.Disconnect();
        }

        static public void SetInteractible(System.Collections.Generic.IEnumerable<Selectable> collection, bool value)
        {
            foreach (var e in collection)
                e.interactable = value;
        }
	}
}
