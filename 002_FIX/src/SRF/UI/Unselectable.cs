/*
 * Keeps its GameObject from staying selected: OnSelect sets a flag, and the next Update clears the
 * EventSystem's selection if this object still holds it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace SRF.UI
{
    [AddComponentMenu("SRF/UI/Unselectable")]
    public sealed class Unselectable : SRMonoBehaviour, ISelectHandler
    {
        private bool _suspectedSelected;

        public void OnSelect(BaseEventData eventData)
        {
            _suspectedSelected = true;
        }

        // Update is called once per frame
        void Update()
        {
            if (!_suspectedSelected)
                return;

            // The selection may have moved since OnSelect, so it is cleared only when this object
            // still holds it.
            if (EventSystem.current.currentSelectedGameObject == this.CachedGameObject)
                EventSystem.current.SetSelectedGameObject(null);

            _suspectedSelected = false;
        }
    }
}
