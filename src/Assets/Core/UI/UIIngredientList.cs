/*
 * Fills its own transform with clones of TemplateObject, one per AddItem call, each showing an
 * item and an amount. Clear destroys every child.
 */
using UnityEngine;

public class UIIngredientList : MonoBehaviour
{
    public GameObject TemplateObject;

    public UIIngredientList()
    {

    }

    public void Clear() {
        GenUtil.DestroyChildren(this.transform);
    }
    public void AddItem(GDItem item, int amt) {
        GameObject obj = GameObject.Instantiate(this.TemplateObject, this.transform, false);
        UIItemQty itemQty = obj.GetComponent<UIItemQty>();
        itemQty.SetItem(item, amt);
        obj.SetActive(true);
    }
}
