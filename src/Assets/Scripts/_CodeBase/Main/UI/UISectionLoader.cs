/*
 * Only holds inspector references for a section header: its labels, content container, arrow
 * button and sprites, hover outline and help button.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class UISectionLoader : MonoBehaviour
{
  public Text HeaderLabel;
  public TextMeshProUGUI HeaderLabelTM;
  public GameObject Container;

  public Button HeaderButton;
  public Image HeaderButtonArrow;
  public Sprite ArrowDownSprite;
  public Sprite ArrowLeftSprite;

  public NicerOutline HoverOutline;

  public Button HelpButton;
}
