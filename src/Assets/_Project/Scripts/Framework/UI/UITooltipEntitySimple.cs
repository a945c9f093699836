using UnityEngine;
using UnityEngine.UI;

namespace MF
{
    public class UITooltipEntitySimple : UIToolTipBase
    {
        public Text Description;

        protected override void OnEntitySet()
        {
            SetHeaderText(_entity.DisplayName);
            Description.text = _entity.Description;
        }
    }
}
