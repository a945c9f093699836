/*
 * Fills a simple tooltip from the set entity, with its display name as the header and its
 * description as the body text.
 */
using UnityEngine;
using UnityEngine.UI;

    public class UITooltipEntitySimple : UIToolTipBase
    {
        public Text Description;

        protected override void OnEntitySet()
        {
            SetHeaderText(_entity.DisplayName);
            Description.text = _entity.Description;
        }
    }
