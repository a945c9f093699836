/// <summary>
/// Represents a game data that is activated to apply attribute effects.
/// </summary>
public class GDAttributeEffectTrigger : GameData
{
    //
    // Game Data Overrides
    //
    public GDAttributeEffectTrigger() : base() {
        GenerateInstanceID = false;
    }

    // Override in subclasses to add the actual effects to the target
    public virtual bool TriggerAttempt(GameData target) {
        // The base never applies anything, so it reports failure.
        return false; // this is the base jass
    }
}
