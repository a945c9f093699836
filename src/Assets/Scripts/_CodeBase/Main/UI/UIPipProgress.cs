/*
 * Pip-style progress display that creates Max copies of a hidden template under this transform.
 * The first Current pips get OnColor and the rest get OffColor.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIPipProgress : UIElementBase
{
  public int Max;
  public int Current;
  public GameObject PipTemplate;
  public Color OnColor;
  public Color OffColor;
  List<GameObject> _pips;

  void Start()
  {
    PipTemplate.SetActive(false);
    GeneratePips();
  }

  public void SetMax(int max)
  {
    Max = max;
    GeneratePips();
  }

  void GeneratePips()
  {
    if(_pips == null)
    {
      _pips = new List<GameObject>();
    }

    foreach(var pipObj in _pips)
    {
      Destroy(pipObj);
    }
    _pips.Clear();

    for(int i = 0; i < Max; i++)
    {
      var pipObj = Instantiate(PipTemplate, transform);
      pipObj.SetActive(true);
      _pips.Add(pipObj);
    }

    // Regenerating the pips always resets progress to zero.
    SetCurrent(0);
  }

  public void SetCurrent(int progress)
  {
    // Values outside 0 to Max are logged and ignored. For example, with Max 5, SetCurrent(3)
    // colours pips 0 to 2 on and pips 3 and 4 off.
    if(progress > Max || progress < 0)
    {
      Debug.LogError(this + " :: Error setting progress. Value is greater than max or less than zero.");
      return;
    }

    Current = progress;

    for(int i = 0; i < Max; i++)
    {
      var img = _pips[i].GetComponent<Image>();

      if(i < Current)
      {
        img.color = OnColor;
      }
      else
      {
        img.color = OffColor;
      }
    }
  }

}
