/*
 * A component holding only a private integer field, _id.
 */
using UnityEngine;

public class UIListItem : MonoBehaviour
{
    private int _id;

    public UIListItem()
    {

    }
}
