/*
 * Structure type that adds nothing to EStructure but a parameterless constructor.
 */
using UnityEngine;

public class ESeatEntity : EStructure
{
    public ESeatEntity()
    {
    }
}
