/*
 * Shows a tooltip's text in whichever of the two text components is assigned. The text is
 * translated when the language manager knows it as a game string key, and is otherwise shown
 * exactly as given.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

    public class UITooltipText : UIElementBase, ITooltip
    {
        public Text TooltipText;
        public TextMeshProUGUI TooltipTextMesh;

        public void SetToolTipData(TooltipData data)
        {
            // Either component, or both, may be assigned; each is filled on its own, and an
            // unassigned one is skipped.
            if (TooltipText != null)
            {
                if (Singleton<GameManager>.Instance.LanguageMgr.GameStringExists(data.Text))
                {
                    TooltipText.text = ExtString.Translate(data.Text);
                }
                else
                {
                    TooltipText.text = data.Text;
                }
            }

            if (TooltipTextMesh != null)
            {
                if (Singleton<GameManager>.Instance.LanguageMgr.GameStringExists(data.Text))
                {
                    TooltipTextMesh.text = ExtString.Translate(data.Text);
                }
                else
                {
                    TooltipTextMesh.text = data.Text;
                }
            }
        }
    }
