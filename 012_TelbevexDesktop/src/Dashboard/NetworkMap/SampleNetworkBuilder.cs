using System.Collections.Generic;
using System.Linq;
using Telbevex.Base;
using Telbevex.Base.Business;

namespace Telbevex.Desktop.Dashboard.NetworkMap
{
  /// <summary>
  /// Builds a small sample population plus pivot map view-models entirely in memory: no server,
  /// no session. Lets the map show selector cards, single-activity cards and milestone gates
  /// without live data.
  /// </summary>
  public static class SampleNetworkBuilder
  {
    // Activity state values used by the demo data.
    private const int StateNotStarted = 0;
    private const int StateInProgress = 2;
    private const int StateComplete = 7;

    public static SampleBundle Build(SampleScenario scenario)
    {
      // Any scenario other than Cable falls through to the mixed sample, so a new enum value
      // silently gets the mixed data.
      return scenario == SampleScenario.CableTypeSequence ? BuildCable() : BuildMixed();
    }

    /// <summary>
    /// Cable scenario: four cables, each carrying Dig → Lay → Test → Backfill. The sequence is
    /// chained as "all &lt;activity&gt;" selector cards matched by cable. A site-ready start gate
    /// and a section-energised end gate sit on maps of their own.
    /// </summary>
    private static SampleBundle BuildCable()
    {
      var bundle = new SampleBundle();
      // Each cable name becomes the activity Key, which the linkers below match on, so cells of
      // different cables never link to each other.
      var cables = new[] { "C1", "C2", "C3", "C4" };
      // Each tuple is (activity name, discipline, sequence order); the name must stay unique
      // because it keys actIdsByName and sourceRefs.
      var activityNames = new[]
      {
        ("Dig", "Civil", 1),
        ("Lay", "Electrical", 2),
        ("Test", "Commissioning", 3),
        ("Backfill", "Civil", 4),
      };

      // Ids run from 1 in creation order: 4 cables × 4 activities take ids 1 to 16, then the two
      // gates take 17 and 18.
      int nextId = 1;

      // Group by activity across all cables so each "all <activity>" selector card can take
      // every cell of that activity.
      var actIdsByName = activityNames.ToDictionary(s => s.Item1, _ => new List<int>());
      var digIds = new List<int>();
      var backfillIds = new List<int>();

      foreach (var cable in cables)
      {
        foreach (var seed in activityNames)
        {
          // C1 complete, C2 in progress, the rest not started.
          int state = cable == "C1" ? StateComplete
                    : cable == "C2" ? StateInProgress
                    : StateNotStarted;

          // The population is keyed by id, and Rollup looks members up here, so every id placed on
          // a card must be added first.
          bundle.Population[nextId] = new SampleActivity
          {
            Id = nextId,
            Title = $"{seed.Item1} {cable}",
            Discipline = seed.Item2,
            State = state,
            Key = cable,
            Order = seed.Item3,
          };
          // Cable-major loop order puts the ids for one activity in cable order, e.g. Dig gets 1,
          // 5, 9, 13.
          actIdsByName[seed.Item1].Add(nextId);

          // Kept separately because the site-ready and commissioning maps need the Dig and
          // Backfill sets without looking them up by name.
          if (seed.Item1 == "Dig") digIds.Add(nextId);
          if (seed.Item1 == "Backfill") backfillIds.Add(nextId);
          nextId++;
        }
      }

      // Two milestone gates: the section-energised gate at the tail and a site-ready gate at the head.
      int gateActId = nextId++;
      // Gates carry no State, so they stay at the default value and never count as complete in any
      // rollup.
      bundle.Population[gateActId] = new SampleActivity
      {
        Id = gateActId,
        Title = "Section energised",
        Discipline = "Commissioning",
        IsMilestone = true,
        Key = "GATE",
      };

      int siteReadyGateId = nextId++;
      bundle.Population[siteReadyGateId] = new SampleActivity
      {
        Id = siteReadyGateId,
        Title = "Site ready",
        Discipline = "Management",
        IsMilestone = true,
        Key = "SITE",
      };

      var map = new MapItem_VM { Name = "Cable install", AccentHex = "#0E7C86" };

      // One "all <activity>" selector card per activity, in sequence order.
      var sourceRefs = new Dictionary<string, SelectorRef_VM>();
      foreach (var seed in activityNames)
      {
        // With only C1 complete, each of these four-member selectors rolls up to 1 of 4, i.e. 25%.
        sourceRefs[seed.Item1] = Selector(map, $"All {seed.Item1}", actIdsByName[seed.Item1], bundle);
      }

      // Each step links to the next one, matched per cable.
      map.Linkers.Add(new Linker_VM
      {
        Source = sourceRefs["Dig"],
        Target = sourceRefs["Lay"],
        Pattern = LinkPattern.MatchByKey,
        Edge = EdgeKind.FS,
        MatchKeyName = "cable",
      });

      // Links are added in chain order Dig→Lay→Test→Backfill; the matching sourceRefs entries must
      // exist before this point.
      map.Linkers.Add(new Linker_VM
      {
        Source = sourceRefs["Lay"],
        Target = sourceRefs["Test"],
        Pattern = LinkPattern.MatchByKey,
        Edge = EdgeKind.FS,
        MatchKeyName = "cable",
      });

      map.Linkers.Add(new Linker_VM
      {
        Source = sourceRefs["Test"],
        Target = sourceRefs["Backfill"],
        Pattern = LinkPattern.MatchByKey,
        Edge = EdgeKind.FS,
        MatchKeyName = "cable",
      });

      bundle.Maps.Add(map);

      // A separate map demonstrating the start-gate milestone: a gate with no predecessor
      // feeding a derived selector, meaning "dig can't start until the site is ready".
      var siteMap = new MapItem_VM { Name = "Mobilisation", AccentHex = "#3F51B5" };
      // Building the gate before the selector also fixes the node order on this map: gate first,
      // then the Dig card.
      var siteReady = Gate(siteMap, "Site ready", siteReadyGateId, bundle);
      var digSelector = Selector(siteMap, "All Dig", digIds, bundle);
      // No MatchKeyName here because the single gate is not per cable; it feeds every Dig at once.
      siteMap.Linkers.Add(new Linker_VM
      {
        Source = siteReady,
        Target = digSelector,
        Pattern = LinkPattern.SetToSet,
        Edge = EdgeKind.FS,
      });
      bundle.Maps.Add(siteMap);

      // A separate map for the end-gate milestone: every backfill feeds the energised gate.
      var gateMap = new MapItem_VM { Name = "Commissioning gate", AccentHex = "#8E44AD" };
      // This selector is built again on its own map, so it is a separate card from the "All
      // Backfill" card on the cable map, with the same members.
      var fitOutSources = Selector(gateMap, "All Backfill", backfillIds, bundle);
      var gateRef = Gate(gateMap, "Section energised", gateActId, bundle);
      // Asterisk pattern gathers every Backfill into one gate, unlike the per-cable Prior links on
      // the main map.
      gateMap.Linkers.Add(new Linker_VM
      {
        Source = fitOutSources,
        Target = gateRef,
        Pattern = LinkPattern.Gate,
        Edge = EdgeKind.FS,
      });
      bundle.Maps.Add(gateMap);

      return bundle;
    }

    /// <summary>
    /// Mixed scenario: a small foundation chain of single-activity cards, a standalone survey
    /// card and two milestone gates, spread over an electrical and a civil map.
    /// </summary>
    private static SampleBundle BuildMixed()
    {
      var bundle = new SampleBundle();
      int nextId = 1;

      // Foundation section's own chain: pour → set bolts → erect steel → pull cable.
      int pourId = nextId++;
      int anchorId = nextId++;
      int steelId = nextId++;
      int cableId = nextId++;
      int surveyId = nextId++;

      bundle.Population[pourId] = new SampleActivity { Id = pourId, Title = "Pour foundation", Discipline = "Civil", State = StateComplete, Key = "F1", Order = 1 };
      bundle.Population[anchorId] = new SampleActivity { Id = anchorId, Title = "Set anchor bolts", Discipline = "Electrical", State = StateInProgress, Key = "F1", Order = 2 };
      // Steel is placed on neither map, so it exists only in the population.
      bundle.Population[steelId] = new SampleActivity { Id = steelId, Title = "Erect steel", Discipline = "Civil", State = StateNotStarted, Key = "F1", Order = 3 };
      bundle.Population[cableId] = new SampleActivity { Id = cableId, Title = "Pull cable", Discipline = "Electrical", State = StateNotStarted, Key = "F1", Order = 4 };

      // A standalone activity with no predecessor or successor.
      bundle.Population[surveyId] = new SampleActivity { Id = surveyId, Title = "Survey baseline", Discipline = "Management", State = StateNotStarted, Key = "X" };

      int energisedGateId = nextId++;
      int handoverGateId = nextId++;
      bundle.Population[energisedGateId] = new SampleActivity { Id = energisedGateId, Title = "Ready for energisation", Discipline = "Commissioning", IsMilestone = true, Key = "G1" };
      bundle.Population[handoverGateId] = new SampleActivity { Id = handoverGateId, Title = "Practical completion", Discipline = "Management", IsMilestone = true, Key = "G2" };

      var map1 = new MapItem_VM { Name = "Electrical", AccentHex = "#E08A2B" };
      // The same activity appears as a separate card on each map; each call makes a new card with
      // its own Guid Id.
      var pour1 = Single(map1, bundle.Population[pourId], bundle);
      var anchor1 = Single(map1, bundle.Population[anchorId], bundle);
      var cableRef1 = Single(map1, bundle.Population[cableId], bundle);
      var energised = Gate(map1, "Ready for energisation", energisedGateId, bundle);

      map1.Linkers.Add(new Linker_VM { Source = pour1, Target = anchor1, Pattern = LinkPattern.SetToSet, Edge = EdgeKind.FS });
      // And cable's own tie into the gate.
      map1.Linkers.Add(new Linker_VM { Source = cableRef1, Target = energised, Pattern = LinkPattern.Gate, Edge = EdgeKind.FS });
      bundle.Maps.Add(map1);

      var map2 = new MapItem_VM { Name = "Civil", AccentHex = "#00838F" };
      var anchor2 = Single(map2, bundle.Population[anchorId], bundle);
      var pour2 = Single(map2, bundle.Population[pourId], bundle);
      var survey = Single(map2, bundle.Population[surveyId], bundle);
      var handover = Gate(map2, "Practical completion", handoverGateId, bundle);

      // On the civil map the link runs anchor→pour, the opposite way from the electrical map.
      map2.Linkers.Add(new Linker_VM { Source = anchor2, Target = pour2, Pattern = LinkPattern.SetToSet, Edge = EdgeKind.FS });

      bundle.Maps.Add(map2);

      return bundle;
    }

    /// <summary>
    /// A derived ("all x") selector card over the given members, built directly here since
    /// <see cref="SampleNetworkBuilder"/> has no database to read from.
    /// </summary>
    private static SelectorRef_VM Selector(MapItem_VM map, string title, IEnumerable<int> members, SampleBundle b)
    {
      var card = new SelectorRef_VM { Title = title, Grain = NodeGrain.Set };
      card.MemberIds.AddRange(members);
      // Rollup runs once at build time, so later state changes in the population are not reflected
      // on the card.
      card.RollupPercent = Rollup(card.MemberIds, b);
      map.Nodes.Add(card);
      return card;
    }

    /// <summary>An independently literal one-off card: no selector, no criterion, just its own row.</summary>
    private static SelectorRef_VM Single(MapItem_VM map, SampleActivity act, SampleBundle b)
    {
      var card = new SelectorRef_VM { Title = act.Title, Grain = NodeGrain.Activity };
      card.MemberIds.Add(act.Id);
      card.RollupPercent = Rollup(card.MemberIds, b);
      map.Nodes.Add(card);
      return card;
    }

    /// <summary>A milestone-gate card.</summary>
    private static SelectorRef_VM Gate(MapItem_VM map, string title, int gateId, SampleBundle b)
    {
      // Gates get no RollupPercent; their subtitle shows "milestone gate" and never reads the
      // percentage.
      var card = new SelectorRef_VM { Title = title, Grain = NodeGrain.Activity, IsGate = true };
      card.MemberIds.Add(gateId);
      map.Nodes.Add(card);
      return card;
    }

    /// <summary>Percentage complete across the card's members, 0 for an empty set.</summary>
    private static double Rollup(List<int> ids, SampleBundle b)
    {
      // Guard against divide-by-zero for an empty member list.
      if (ids.Count == 0)
      {
        return 0;
      }

      // Ids missing from the population count as not complete but still count in the denominator.
      int complete = ids.Count(i => b.Population.TryGetValue(i, out var a) && a.State == StateComplete);
      return 100.0 * complete / ids.Count;
    }
  }
}
