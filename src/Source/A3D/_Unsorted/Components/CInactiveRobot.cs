using UnityEngine;

/// <summary>
/// Once activated, this entity is replaced by a "bot_walker" colonist spawned on its primary cell.
/// </summary>
public class CInactiveRobot : EntityComponent {
    // State Properties ------------------
    public CInactiveRobot() { }

    public override string SectionUIClass {
        get { return "UISectionInactiveRobot"; }
    }

    public override string SectionUIHeaderStrID {
        get { return "uisecheader.inactiverobot"; }
    }

    // Behaviors ------------------

    // Blueprint Construction has been finished, so, activate the legendary robot! (And destroy self obviously as that's what they do)
    public void ActivateRobot() {
        GDColonist t_spawnColonist = Singleton<GameManager>.Instance.ColonistMgr.SpawnColonist(
                                                            ParentAsEntity.PrimaryCell,
                                                            EColonistSpawnSource.InactiveRobot,
                                                            "bot_walker"
                                                            );

        // The int overload excludes the max, so age is 350 to 399.
        t_spawnColonist.Age = UnityEngine.Random.Range(350, 400);
        Singleton<GameManager>.Instance.SelectionMgr.SetSelectedClickEntity(t_spawnColonist.ColonistEntity);

        // Destroyed last, after its PrimaryCell has been used for the spawn.
        ParentAsEntity.Destroy();
    }
}
