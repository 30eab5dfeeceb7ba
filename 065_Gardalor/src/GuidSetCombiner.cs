/*
 * Picks out sets of Guids from five fixed tables and keeps only the sets whose every member
 * appears in a list the caller gives. SelectCompatibleGroups walks one table in order. Each set
 * that is fully contained is either unioned into one running set or passed to
 * TryMergeWithOverlapping. That method grows an already selected set only when every pair of ids
 * in the result appears together in some set of the same table. The tables are static readonly
 * arrays handed out as-is by the properties, so all callers share them, and merging is greedy, so
 * table order affects the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class GuidSetCombiner
{
    /// <summary>
    /// Returns the shared array itself, not a copy, so a caller that replaces an element or edits
    /// one of its sets changes it for every later call; the other four properties behave the same
    /// way.
    /// </summary>
    public static HashSet<Guid>[] PrimaryGroups
    {
        get
        {
            return primaryGroups;
        }
    }
    public static HashSet<Guid>[] SecondaryGroups
    {
        get
        {
            return secondaryGroups;
        }
    }
    public static HashSet<Guid>[] TertiaryGroups
    {
        get
        {
            return tertiaryGroups;
        }
    }
    public static HashSet<Guid>[] QuaternaryGroups
    {
        get
        {
            return quaternaryGroups;
        }
    }
    public static HashSet<Guid>[] QuinaryGroups
    {
        get
        {
            return quinaryGroups;
        }
    }
    /// <summary>
    /// With mergeAll true the result holds at most one set, the union of all qualifying groups, and
    /// is empty when none qualifies. With mergeAll false, groups also serves as the table of
    /// allowed pairs. Example: items {a,b,c} and groups {a,b}, {a,c}, {b,c}, {a,d}. First {a,b} is
    /// appended. Then {a,c} merges into {a,b,c}, because ab, ac and bc each appear in groups. Then
    /// {b,c} merges into the same content. Finally {a,d} is skipped because d is not in items.
    /// </summary>
    public static List<HashSet<Guid>> SelectCompatibleGroups(
       List<Guid> items,
       HashSet<Guid>[] groups,
       bool mergeAll
    )
    {
        // Order here matters: TryMergeWithOverlapping tries existing entries front to back and
        // moves each merged set to the end.
        List<HashSet<Guid>> selected = new List<HashSet<Guid>>();
        foreach (var group in groups)
        {
            // List.Contains scans items linearly, so this test costs the group size times the item
            // count; repeated ids in items change nothing, and an empty group would pass
            // trivially.
            if (group.All(items.Contains))
            {
                if (mergeAll)
                {
                    // In merge-all mode the list never holds more than one set, so its first
                    // entry, when present, is the running union.
                    HashSet<Guid> first = selected.FirstOrDefault();
                    if (first == null)
                    {
                        // The copy lets the UnionWith below grow a set owned by the result,
                        // leaving the table's own set unchanged.
                        first = new HashSet<Guid>(group);
                        selected.Add(first);
                    }
                    else
                    {
                        first.UnionWith(group);
                    }
                }
                else if (!TryMergeWithOverlapping(group, ref selected, groups))
                {
                    // No overlapping entry could be grown into a fully paired set, so the group
                    // goes in alone; this is the table's own set object, so the result can share
                    // set instances with groups.
                    selected.Add(group);
                }
            }
        }
        // Without mergeAll, entries can still overlap: with items {a,b,d} and groups {a,b}, {b,d},
        // the union {a,b,d} fails because no group holds both a and d, so both pairs come back
        // separately.
        return selected;
    }
    /// <summary>
    /// Folds candidate into the first selected set that shares an id with it and whose union passes
    /// the pair test, then returns true; returns false and leaves selected untouched when no
    /// overlapping entry qualifies. The pair test requires that, for every two distinct ids in the
    /// union, some set in knownGroups contains both, so against a table of one-element sets only a
    /// one-id union can pass.
    /// </summary>
    private static bool TryMergeWithOverlapping(
       HashSet<Guid> candidate,
       ref List<HashSet<Guid>> selected,
       HashSet<Guid>[] knownGroups
    )
    {
        // The Where filter is evaluated lazily over selected; the list is changed only just before
        // the return below, so the enumeration is never advanced after a change.
        foreach (var existing in selected.Where(candidate.Overlaps))
        {
            // Building a new set means a rejected union leaves existing exactly as it was for the
            // next overlapping entry to be tried.
            var merged = new HashSet<Guid>(existing);
            merged.UnionWith(candidate);
            // Checks every ordered pair of distinct ids, building a two-element set per pair and
            // scanning knownGroups for a superset, so the cost grows with the square of the union
            // size times the table length. The Guid inequality skips an id paired with itself, so
            // a one-element union passes without any lookup.
            if (merged.All(
               id => merged.Where(other => other != id).All(other => knownGroups.Any(known => known.IsSupersetOf(
                        new HashSet<Guid>
                        {
                                id,
                                other
                        }
                    )))
            ))
            {
                // Collects other selected entries that lie wholly inside the merged set so they
                // are not kept as redundant subsets; the inequality with existing compares HashSet
                // references, not contents.
                var covered = selected.Where(other => other != existing).Where(merged.IsSupersetOf).ToList();
                // covered.Contains also matches by reference, so exactly the collected set objects
                // are removed.
                selected.RemoveAll(covered.Contains);
                // existing is removed and merged appended, so after every successful merge the
                // grown set sits at the end of the list.
                selected.Remove(existing);
                selected.Add(merged);
                return true;
            }
        }
        // Reached when selected is empty, when nothing in it overlaps candidate, or when every
        // overlapping union failed the pair test.
        return false;
    }
    /// <summary>
    /// Two-element sets. When this array is passed as groups, it is also the pair table, so a
    /// merged result survives only if each two of its ids share one entry here. Sets are compared
    /// by content, and entry order decides which merges are tried first.
    /// </summary>
    private static readonly HashSet<Guid>[] primaryGroups = new[]
    {
            new HashSet<Guid>
            {
                    new Guid( "87206A47-7423-4060-B4EC-A9EFC518EA78" ),
                    new Guid( "A20F7DEA-F95E-4259-854D-85A2CC3D63D2" )
            },
            new HashSet<Guid>
            {
                    new Guid( "A20F7DEA-F95E-4259-854D-85A2CC3D63D2" ),
                    new Guid( "F5F3730A-715B-402D-A660-EAAE2832A613" )
            },
            new HashSet<Guid>
            {
                    new Guid( "A20F7DEA-F95E-4259-854D-85A2CC3D63D2" ),
                    new Guid( "BB3B38A2-22D4-41B1-A577-32F2CF109F2B" )
            },
            new HashSet<Guid>
            {
                    new Guid( "A20F7DEA-F95E-4259-854D-85A2CC3D63D2" ),
                    new Guid( "74C3C7B3-21CC-440D-9AE4-8A041EADC240" )
            },
            new HashSet<Guid>
            {
                    new Guid( "A20F7DEA-F95E-4259-854D-85A2CC3D63D2" ),
                    new Guid( "35FC4843-AE5F-4954-8C38-B899224ED576" )
            },
            new HashSet<Guid>
            {
                    new Guid( "A20F7DEA-F95E-4259-854D-85A2CC3D63D2" ),
                    new Guid( "4DB4D1D7-1F67-440F-9ED2-182C78184105" )
            },
            new HashSet<Guid>
            {
                    new Guid( "A20F7DEA-F95E-4259-854D-85A2CC3D63D2" ),
                    new Guid( "EDF48EE0-55B0-75C0-93A0-98E739AA6124" )
            },
            new HashSet<Guid>
            {
                    new Guid( "A20F7DEA-F95E-4259-854D-85A2CC3D63D2" ),
                    new Guid( "B102C212-4E53-3BA0-83A3-E761274BCBA9" )
            },
            new HashSet<Guid>
            {
                    new Guid( "A20F7DEA-F95E-4259-854D-85A2CC3D63D2" ),
                    new Guid( "5E779E1C-6AC9-4561-A004-1F4B11760B31" )
            },
            new HashSet<Guid>
            {
                    new Guid( "A20F7DEA-F95E-4259-854D-85A2CC3D63D2" ),
                    new Guid( "2C3CA5DE-0BDA-41E5-AF97-8E226BA4E444" )
            },
            new HashSet<Guid>
            {
                    new Guid( "87206A47-7423-4060-B4EC-A9EFC518EA78" ),
                    new Guid( "9B4CFCBB-8144-4F27-865D-D5DFAA8C44F9" )
            },
            new HashSet<Guid>
            {
                    new Guid( "11EA4B56-559B-4AB7-B8A7-80EB116BF56D" ),
                    new Guid( "19E81851-F745-4F71-AE70-1D4B7BC3900B" )
            },
            new HashSet<Guid>
            {
                    new Guid( "F5F3730A-715B-402D-A660-EAAE2832A613" ),
                    new Guid( "74C3C7B3-21CC-440D-9AE4-8A041EADC240" )
            },
            new HashSet<Guid>
            {
                    new Guid( "F5F3730A-715B-402D-A660-EAAE2832A613" ),
                    new Guid( "19E81851-F745-4F71-AE70-1D4B7BC3900B" )
            },
            new HashSet<Guid>
            {
                    new Guid( "F5F3730A-715B-402D-A660-EAAE2832A613" ),
                    new Guid( "B102C212-4E53-3BA0-83A3-E761274BCBA9" )
            },
            new HashSet<Guid>
            {
                    new Guid( "F5F3730A-715B-402D-A660-EAAE2832A613" ),
                    new Guid( "5E779E1C-6AC9-4561-A004-1F4B11760B31" )
            },
            new HashSet<Guid>
            {
                    new Guid( "BB3B38A2-22D4-41B1-A577-32F2CF109F2B" ),
                    new Guid( "74C3C7B3-21CC-440D-9AE4-8A041EADC240" )
            },
            new HashSet<Guid>
            {
                    new Guid( "BB3B38A2-22D4-41B1-A577-32F2CF109F2B" ),
                    new Guid( "19E81851-F745-4F71-AE70-1D4B7BC3900B" )
            },
            new HashSet<Guid>
            {
                    new Guid( "BB3B38A2-22D4-41B1-A577-32F2CF109F2B" ),
                    new Guid( "5E779E1C-6AC9-4561-A004-1F4B11760B31" )
            },
            new HashSet<Guid>
            {
                    new Guid( "BB3B38A2-22D4-41B1-A577-32F2CF109F2B" ),
                    new Guid( "B102C212-4E53-3BA0-83A3-E761274BCBA9" )
            },
            new HashSet<Guid>
            {
                    new Guid( "74C3C7B3-21CC-440D-9AE4-8A041EADC240" ),
                    new Guid( "19E81851-F745-4F71-AE70-1D4B7BC3900B" )
            },
            new HashSet<Guid>
            {
                    new Guid( "74C3C7B3-21CC-440D-9AE4-8A041EADC240" ),
                    new Guid( "5E779E1C-6AC9-4561-A004-1F4B11760B31" )
            },
            new HashSet<Guid>
            {
                    new Guid( "74C3C7B3-21CC-440D-9AE4-8A041EADC240" ),
                    new Guid( "B102C212-4E53-3BA0-83A3-E761274BCBA9" )
            },
            new HashSet<Guid>
            {
                    new Guid( "5E779E1C-6AC9-4561-A004-1F4B11760B31" ),
                    new Guid( "B102C212-4E53-3BA0-83A3-E761274BCBA9" )
            },
            new HashSet<Guid>
            {
                    new Guid( "A20F7DEA-F95E-4259-854D-85A2CC3D63D2" ),
                    new Guid( "9B4CFCBB-8144-4F27-865D-D5DFAA8C44F9" )
            }
    };
    /// <summary>
    /// Also two-element sets, used like the primary table; it is checked only against itself, so a
    /// pair listed only in the primary table does not let a merge through here.
    /// </summary>
    private static readonly HashSet<Guid>[] secondaryGroups = new[]
    {
            new HashSet<Guid>
            {
                    new Guid( "A20F7DEA-F95E-4259-854D-85A2CC3D63D2" ),
                    new Guid( "3FD6A594-8795-44F9-B1E1-8D53112E518C" )
            },
            new HashSet<Guid>
            {
                    new Guid( "A20F7DEA-F95E-4259-854D-85A2CC3D63D2" ),
                    new Guid( "19E81851-F745-4F71-AE70-1D4B7BC3900B" )
            },
            new HashSet<Guid>
            {
                    new Guid( "F5F3730A-715B-402D-A660-EAAE2832A613" ),
                    new Guid( "65051ABD-6493-4078-A187-628A1E04FCEF" )
            },
            new HashSet<Guid>
            {
                    new Guid( "74C3C7B3-21CC-440D-9AE4-8A041EADC240" ),
                    new Guid( "65051ABD-6493-4078-A187-628A1E04FCEF" )
            },
            new HashSet<Guid>
            {
                    new Guid( "35FC4843-AE5F-4954-8C38-B899224ED576" ),
                    new Guid( "5E779E1C-6AC9-4561-A004-1F4B11760B31" )
            },
            new HashSet<Guid>
            {
                    new Guid( "35FC4843-AE5F-4954-8C38-B899224ED576" ),
                    new Guid( "B102C212-4E53-3BA0-83A3-E761274BCBA9" )
            },
            new HashSet<Guid>
            {
                    new Guid( "A20F7DEA-F95E-4259-854D-85A2CC3D63D2" ),
                    new Guid( "86C4DA90-11F3-4EF6-9420-8EAEB1D565A0" )
            },
            new HashSet<Guid>
            {
                    new Guid( "A20F7DEA-F95E-4259-854D-85A2CC3D63D2" ),
                    new Guid( "EDF48EE0-78B0-45C0-93A0-98E739996124" )
            },
            new HashSet<Guid>
            {
                    new Guid( "A20F7DEA-F95E-4259-854D-85A2CC3D63D2" ),
                    new Guid( "C1E048A3-362B-4902-B588-51EA50A4B497" )
            },
            new HashSet<Guid>
            {
                    new Guid( "A20F7DEA-F95E-4259-854D-85A2CC3D63D2" ),
                    new Guid( "11EA4B56-559B-4AB7-B8A7-80EB116BF56D" )
            },
            new HashSet<Guid>
            {
                    new Guid( "A20F7DEA-F95E-4259-854D-85A2CC3D63D2" ),
                    new Guid( "65051ABD-6493-4078-A187-628A1E04FCEF" )
            },
            new HashSet<Guid>
            {
                    new Guid( "A20F7DEA-F95E-4259-854D-85A2CC3D63D2" ),
                    new Guid( "57EA4B56-559B-4AB7-B8A7-80EB116BF56D" )
            },
            new HashSet<Guid>
            {
                    new Guid( "A20F7DEA-F95E-4259-854D-85A2CC3D63D2" ),
                    new Guid( "AC4507D5-3F91-43B2-BD43-7832E7A984AD" )
            },
            new HashSet<Guid>
            {
                    new Guid( "A20F7DEA-F95E-4259-854D-85A2CC3D63D2" ),
                    new Guid( "F41B3543-2738-4D8B-9FCE-E2399A7E9220" )
            },
            new HashSet<Guid>
            {
                    new Guid( "F5F3730A-715B-402D-A660-EAAE2832A613" ),
                    new Guid( "57EA4B56-559B-4AB7-B8A7-80EB116BF56D" )
            },
            new HashSet<Guid>
            {
                    new Guid( "F5F3730A-715B-402D-A660-EAAE2832A613" ),
                    new Guid( "3FD6A594-8795-44F9-B1E1-8D53112E518C" )
            },

            new HashSet<Guid>
            {
                    new Guid( "BB3B38A2-22D4-41B1-A577-32F2CF109F2B" ),
                    new Guid( "3FD6A594-8795-44F9-B1E1-8D53112E518C" )
            },

            new HashSet<Guid>
            {
                    new Guid( "BB3B38A2-22D4-41B1-A577-32F2CF109F2B" ),
                    new Guid( "57EA4B56-559B-4AB7-B8A7-80EB116BF56D" )
            },

            new HashSet<Guid>
            {
                    new Guid( "74C3C7B3-21CC-440D-9AE4-8A041EADC240" ),
                    new Guid( "3FD6A594-8795-44F9-B1E1-8D53112E518C" )
            },

            new HashSet<Guid>
            {
                    new Guid( "74C3C7B3-21CC-440D-9AE4-8A041EADC240" ),
                    new Guid( "57EA4B56-559B-4AB7-B8A7-80EB116BF56D" )
            },

            new HashSet<Guid>
            {
                    new Guid( "57EA4B56-559B-4AB7-B8A7-80EB116BF56D" ),
                    new Guid( "2C3CA5DE-0BDA-41E5-AF97-8E226BA4E444" )
            }
    };
    /// <summary>
    /// One-element sets with distinct ids. No entry holds two ids, so with mergeAll false nothing
    /// merges and each contained entry comes back alone. With mergeAll true the result is the
    /// single set of these ids found in items.
    /// </summary>
    private static readonly HashSet<Guid>[] tertiaryGroups = new[]
    {
            new HashSet<Guid>
            {
                    new Guid( "A20F7DEA-F95E-4259-854D-85A2CC3D63D2" )
            },
            new HashSet<Guid>
            {
                    new Guid( "9B4CFCBB-8144-4F27-865D-D5DFAA8C44F9" )
            }
    };
    /// <summary>
    /// One-element sets with distinct ids, used the same way as the tertiary table: separate
    /// entries without mergeAll, one union of the ids present in items with it.
    /// </summary>
    private static readonly HashSet<Guid>[] quaternaryGroups = new[]
    {
            new HashSet<Guid>
            {
                    new Guid( "74C3C7B3-21CC-440D-9AE4-8A041EADC240" )
            },
            new HashSet<Guid>
            {
                    new Guid( "F5F3730A-715B-402D-A660-EAAE2832A613" )
            },
            new HashSet<Guid>
            {
                    new Guid( "BB3B38A2-22D4-41B1-A577-32F2CF109F2B" )
            },
            new HashSet<Guid>
            {
                    new Guid( "B102C212-4E53-3BA0-83A3-E761274BCBA9" )
            },
            new HashSet<Guid>
            {
                    new Guid( "5E779E1C-6AC9-4561-A004-1F4B11760B31" )
            },
            new HashSet<Guid>
            {
                    new Guid( "86C4DA90-11F3-4EF6-9420-8EAEB1D565A0" )
            },
            new HashSet<Guid>
            {
                    new Guid( "37EA4B56-949B-4AB7-B8A7-80EB116BF56D" )
            },
            new HashSet<Guid>
            {
                    new Guid( "3FD6A594-8795-44F9-B1E1-8D53112E518C" )
            },
            new HashSet<Guid>
            {
                    new Guid( "19E81851-F745-4F71-AE70-1D4B7BC3900B" )
            },
            new HashSet<Guid>
            {
                    new Guid( "65051ABD-6493-4078-A187-628A1E04FCEF" )
            },
            new HashSet<Guid>
            {
                    new Guid( "35FC4843-AE5F-4954-8C38-B899224ED576" )
            },
            new HashSet<Guid>
            {
                    new Guid( "EDF48EE0-78B0-45C0-93A0-98E739996124" )
            },
            new HashSet<Guid>
            {
                    new Guid( "EDF48EE0-55B0-75C0-93A0-98E739AA6124" )
            },
            new HashSet<Guid>
            {
                    new Guid( "C1E048A3-362B-4902-B588-51EA50A4B497" )
            },
            new HashSet<Guid>
            {
                    new Guid( "87206A47-7423-4060-B4EC-A9EFC518EA78" )
            },
            new HashSet<Guid>
            {
                    new Guid( "F41B3543-2738-4D8B-9FCE-E2399A7E9220" )
            },
            new HashSet<Guid>
            {
                    new Guid( "4DB4D1D7-1F67-440F-9ED2-182C78184105" )
            },
            new HashSet<Guid>
            {
                    new Guid( "AC4507D5-3F91-43B2-BD43-7832E7A984AD" )
            },
            new HashSet<Guid>
            {
                    new Guid( "2C3CA5DE-0BDA-41E5-AF97-8E226BA4E444" )
            },
            new HashSet<Guid>
            {
                    new Guid( "82DC8120-DFC9-4F21-A6B6-CC4033414A2C" )
            },
            new HashSet<Guid>
            {
                    new Guid( "57EA4B56-559B-4AB7-B8A7-80EB116BF56D" )
            },
            new HashSet<Guid>
            {
                    new Guid( "11EA4B56-559B-4AB7-B8A7-80EB116BF56D" )
            }
    };
    /// <summary>
    /// One-element sets with distinct ids; as with the other single-id tables, a merged union here
    /// can never hold more than one id.
    /// </summary>
    private static readonly HashSet<Guid>[] quinaryGroups = new[]
    {
            new HashSet<Guid>
            {
                    new Guid( "F5F3730A-715B-402D-A660-EAAE2832A613" )
            },

            new HashSet<Guid>
            {
                    new Guid( "74C3C7B3-21CC-440D-9AE4-8A041EADC240" )
            }
    };
}
