/*
 * Supplies display names and background text for staff. Preset people have fixed bios keyed by
 * exact name, and anyone else gets a per-type default. D-class names come from a process-wide
 * counter that a caller can read and restore. Other types take names from fixed pools, preferring
 * names that have no preset bio.
 */
namespace FendeZa.Core.Personnel;

/// <summary>
/// 预设人员背景资料库。
/// </summary>
public static class PersonnelBioDatabase
{
    private static readonly Dictionary<string, string> Bios = new()
    {
        // 初始站点人员
        ["张博士"] = "异常物理学专家，曾参与三项 Safe 级收容物研究项目。性格严谨，加班是常态。",
        ["李研究员"] = "生物异常方向研究员，擅长样本分析与收容协议撰写。",
        ["王安保"] = "安保部队小队长，熟悉站点布局，负责主走廊巡逻。",
        ["赵警卫"] = "重收容区外围警卫，反应敏捷，持有基金会标准武装。",
        ["陈工程师"] = "资深设施工程师，柴油发电与水处理系统的主要维护者。",
        ["刘医护"] = "医疗官，负责站点人员健康与轻度生化污染处置。",
        ["D-8943"] = "因刑事判决转入D级计划，现分配至一般劳务岗位。",
        ["D-1204"] = "D级人员，近期参与食堂后勤搬运工作。",
        ["D-3371"] = "D级人员，处于观察期，禁止进入重收容区。",

        // 新征聘——核心团队成员
        ["周博士"] = "新调入的异常物理学专家，熟悉观察室数据采集流程。",
        ["吴研究员"] = "生物化学方向研究员，负责 SCP 样本封存与初步分析。",
        ["周安保"] = "安保新兵，已完成基金会标准武装与收容突破响应训练。",
        ["吴警卫"] = "外围巡逻警卫，熟悉站点门禁与监控点位。",
        ["周工程师"] = "设施维护工程师，专长电力分配与备用发电系统。",
        ["周医护"] = "站点医疗官，持有基金会生化防护资质。",
    };

    private static readonly string[] ScientistNames = ["周博士", "吴研究员", "孙博士", "钱研究员", "郑博士", "冯研究员"];
    private static readonly string[] SecurityNames = ["周安保", "吴警卫", "孙队长", "钱巡逻", "郑哨兵", "冯护卫"];
    private static readonly string[] EngineerNames = ["周工程师", "吴技师", "孙维护", "钱电工", "郑管道", "冯机械"];
    private static readonly string[] MedicNames = ["周医护", "吴医官", "孙护士", "钱急救", "郑生化", "冯隔离"];

    /// <summary>
    /// The counter is static, so it is shared by every world in the process until
    /// RestoreDClassCounter sets it.
    /// </summary>
    private static int _dClassCounter = 9000;

    public static int GetDClassCounter() => _dClassCounter;

    /// <summary>
    /// Values below 9000 are raised to 9000, so restoring 8000 makes the next D-class name D-9001.
    /// </summary>
    public static void RestoreDClassCounter(int counter)
    {
        _dClassCounter = Math.Max(9000, counter);
    }

    public static string GenerateName(PersonnelType type)
    {
        return type switch
        {
            PersonnelType.DClass => $"D-{++_dClassCounter}",
            PersonnelType.Scientist => PickUnused(ScientistNames),
            PersonnelType.Security => PickUnused(SecurityNames),
            PersonnelType.Engineer => PickUnused(EngineerNames),
            PersonnelType.Medic => PickUnused(MedicNames),
            PersonnelType.MtfCandidate or PersonnelType.Mtf => PickUnused(SecurityNames),
            _ => "编内-" + Guid.NewGuid().ToString()[..4],
        };
    }

    public static string GetBio(StaffMember person)
    {
        return Bios.TryGetValue(person.Name, out var bio)
            ? bio
            : GetDefaultBio(person.Type);
    }

    /// <summary>
    /// A name counts as used only if it is a key in Bios. In ScientistNames, for example, 周博士 and
    /// 吴研究员 have preset bios, so the result is 孙博士. The random fallback runs only if every name in
    /// the pool has a bio.
    /// </summary>
    private static string PickUnused(string[] pool)
    {
        // 尝试返回一个未被使用的名字（不在 Bios 字典中的、池内的）
        foreach (var n in pool)
        {
            if (!Bios.ContainsKey(n))
                return n;
        }
        // 所有名字都被初始化人员占用 → 随机选一个
        return pool[Random.Shared.Next(pool.Length)];
    }

    private static string GetDefaultBio(PersonnelType type) => type switch
    {
        PersonnelType.Scientist => "基金会科研人员，负责异常现象研究与分析。",
        PersonnelType.Security => "站点安保人员，负责收容设施巡逻与危机响应。",
        PersonnelType.Engineer => "工程组技师，负责设施施工、扩建与电力基础设施维护。",
        PersonnelType.DClass => "D级人员，站点Disposable劳动力，执行高危任务。",
        PersonnelType.Medic => "医疗官，负责员工健康与生化污染处理。",
        PersonnelType.MtfCandidate => "特遣队候选，正在接受基金会标准战术课程。",
        PersonnelType.Mtf => "机动特遣队队员，执行外勤捕获与紧急重收容任务。",
        _ => "基金会站点在编人员。",
    };
}
