/*
 * Wires AI support onto an entity when the component is attached. It reuses an existing CGOAPAgent
 * or adds one, then adds a CGOAPMemory and a CNavAgent, and exposes all three through read-only
 * properties.
 */
using UnityEngine;

public class CAIController : EntityComponent {
    private CGOAPAgent _goapAgent;
    private CGOAPMemory _goapMemory;
    private CNavAgent _navAgent;

    public CGOAPAgent GOAPAgent { get { return _goapAgent; } }
    public CGOAPMemory GOAPMemory { get { return _goapMemory; } }
    public CNavAgent NavAgent { get { return _navAgent; } }

    public override void OnAddedToEntity() {
        base.OnAddedToEntity();
        // Template objects get no sub-components, so on them all three properties stay null.
        if (Parent == null || Parent.IsTemplateObject) return;

        _goapAgent = Parent.FindComponent<CGOAPAgent>();
        if (_goapAgent == null) {
            _goapAgent = Parent.AddComponent(new CGOAPAgent(), true) as CGOAPAgent;
        }
        _goapMemory = Parent.AddComponent(new CGOAPMemory(), true) as CGOAPMemory;
        _navAgent = Parent.AddComponent(new CNavAgent(), true) as CNavAgent;
    }
}
