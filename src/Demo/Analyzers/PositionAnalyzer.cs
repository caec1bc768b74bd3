/*
 * Gathers kill, death, assist and flash-detonation positions into one list once the match analyzer
 * reports that the match has started. Kill data arrives through the stats analyzer's event and
 * flash detonations through the parser's event. Setup subscribes both handlers and TearDown
 * removes the same two.
 */
using DemoInfo;
using SourceUtils.Demo.Data;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Numerics;

namespace SourceUtils.Demo.Analyzers
{
    public class PositionAnalyzer : GenericDemoAnalyzer
    {
        public List<PositionEntry> KillPositions { get; } = new();

        private readonly MatchAnalyzer _matchAnalyzer;
        private readonly StatsAnalyzer _statsAnalyzer;

        public PositionAnalyzer(MatchAnalyzer matchAnalyzer, StatsAnalyzer statsAnalyzer)
        {
            _matchAnalyzer = matchAnalyzer;
            _statsAnalyzer = statsAnalyzer;
        }

        public override void Setup()
        {
            _statsAnalyzer.PlayerKilledStats += StatsAnalyzer_PlayerKilledStats;
            Parser.FlashNadeExploded += Parser_FlashNadeExploded;
        }

        public override void TearDown()
        {
            _statsAnalyzer.PlayerKilledStats -= StatsAnalyzer_PlayerKilledStats;
            Parser.FlashNadeExploded -= Parser_FlashNadeExploded;
        }

        #region Handlers

        private void StatsAnalyzer_PlayerKilledStats(object sender, PlayerKilledStatsEventArgs e)
        {
            // Nothing is recorded while IsMatchStarted is false, and suicides and team kills add
            // no entries at all.
            if (!_matchAnalyzer.IsMatchStarted) { return; }
            if (e.IsSuicide || e.IsTeamKill) { return; }

            // Each counted kill adds two entries (killer and victim), plus a third when an
            // assister is present.
            KillPositions.Add(new(e, e.Killer, PositionType.Kill));
            KillPositions.Add(new(e, e.Victim, PositionType.Death));
            if(e.Assister != null)
            {
                // A null IsFlashAssist fails the equality check, so it is recorded as a plain
                // Assist.
                KillPositions.Add(new(e, e.Assister, e.IsFlashAssist == true ? PositionType.FlashAssist : PositionType.Assist));
            }
        }

        private void Parser_FlashNadeExploded(object sender, FlashEventArgs e)
        {
            if (!_matchAnalyzer.IsMatchStarted) { return; }
            if (e.NadeType != EquipmentElement.Flash) { return; }

            // The parser's current time at detonation is stored in the KillTime field.
            KillPositions.Add(new(e, Parser.CurrentTime));
        }

        #endregion
    }
}
