/// <summary>
/// The tutorials; each name is also the name of its script under Tutorials/.
/// </summary>
public enum TutorialInvokeTypes
{
    Custom,
    First_time_level_one_first,
    First_time_level_one_second,
    First_time_shots,
    First_time_world_map,
    First_time_level_five,
    First_time_complete_level_eight,
    First_time_flower_pop_introduction,
    Second_time_flower_pop_introduktion,
    Third_time_flower_pop_introduktion,
    Fourth_time_flower_pop_introduktion,
    First_time_golden_nut_introduction,
    First_time_hive_peg_introduction,
    First_time_rubber_peg_introduction,
    First_time_blue_flowers_new_gamemode,
    First_time_dream_machine_forced,
    First_time_dream_machine_manual,
    DreamMachine_Win,
}
