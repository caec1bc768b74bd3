/*
 * Collects per-round match data from a demo parser: round start and end ticks, winners, player
 * positions and view angles, grenade paths, kill stats and bomb events. A round record is created
 * when the match starts and on each round start, keyed by the match analyzer's current round
 * number. Later events are filed into the current round's record through GetCurrentRoundData, or
 * into the shared DiscardedRoundEvents record when no record exists for that round. One counter
 * issues grenade ids for both thrown projectiles and smoke or fire areas, and a map from entity id
 * to grenade id lets projectile position updates find their record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using DemoInfo;
using Serilog;
using SourceUtils.Data;
using SourceUtils.Demo.Data;
using SourceUtils.Demo.Extensions;

namespace SourceUtils.Demo.Analyzers
{
    public class RoundEventAnalyzer : GenericDemoAnalyzer
    {
        private readonly MatchAnalyzer _matchAnalyzer;
        private readonly StatsAnalyzer _statsAnalyzer;

        /// <summary>
        /// Keyed by round number; entries are added only by the MatchStarted and RoundStart
        /// handlers and are never removed.
        /// </summary>
        public Dictionary<int, RoundData> RoundData { get; } = new Dictionary<int, RoundData>();
        /// <summary>
        /// Catch-all record, with round 0 and start tick 0, for events that arrive while the
        /// current round has no entry in RoundData.
        /// </summary>
        public RoundData DiscardedRoundEvents { get; } = new RoundData(0, 0);
        /// <summary>
        /// Shared by NewProjectile, SmokeNadeStarted and FireNadeStarted, so their ids never
        /// collide: if a projectile takes 5, the next smoke takes 6.
        /// </summary>
        private int _grenadeId;
        /// <summary>
        /// Holds only projectiles that are still live, because ProjectileLeft removes their
        /// entries.
        /// </summary>
        private Dictionary<int, int> _entityProjectile = new Dictionary<int, int>();

        public RoundEventAnalyzer(MatchAnalyzer matchAnalyzer, StatsAnalyzer statsAnalyzer)
        {
            _matchAnalyzer = matchAnalyzer;
            _statsAnalyzer = statsAnalyzer;
        }

        /// <summary>
        /// Attached only from the MatchStarted handler, so movement, projectile and kill data
        /// before the match starts is not recorded.
        /// </summary>
        private void SubscribeMatchEvents()
        {
            Parser.PlayerViewDirectionChanged += PlayerViewDirectionChanged;
            Parser.PlayerPositionChanged += PlayerPositionChanged;
            Parser.ProjectilePositionChanged += ProjectilePositionChanged;
            _statsAnalyzer.PlayerKilledStats += StatsAnalyzerOnPlayerKilledStats;
        }
        
        public override void Setup()
        {
            _matchAnalyzer.MatchStarted += (sender, e) =>
            {
                SubscribeMatchEvents();

                // MatchStarted and RoundStart can both run for the same round number, and
                // Dictionary.Add would throw on the repeated key.
                if (!RoundData.ContainsKey(_matchAnalyzer.CurrentRound))
                {
                    RoundData.Add(_matchAnalyzer.CurrentRound, new RoundData(_matchAnalyzer.CurrentRound, Parser.CurrentTick));
                }
            };

            Parser.RoundStart += (sender, e) =>
            {
                if (!RoundData.ContainsKey(_matchAnalyzer.CurrentRound))
                {
                    RoundData.Add(_matchAnalyzer.CurrentRound, new RoundData(_matchAnalyzer.CurrentRound, Parser.CurrentTick));
                }
            };

            Parser.RoundEnd += (sender, e) =>
            {
                if (!RoundData.Any())
                    return;

                // Takes the last entry the dictionary enumerates as the round that just ended.
                var roundData = RoundData.Last().Value;
                roundData.Winner = _matchAnalyzer.GetTeamSide(e.Winner);
                roundData.Reason = e.Reason;
                roundData.RoundEnd = Parser.CurrentTick;
            };
            
            Parser.WeaponFired += (_, e) =>
            {
            };
            
            Parser.NewProjectile += (o, e) =>
            {
                // A repeated entity id replaces its old mapping instead of making Add throw, so
                // later position updates go to the new grenade id.
                if (_entityProjectile.ContainsKey(e.NewProjectile.EntityId))
                {
                    Logger.Warning("Found duplicate entityId {EntityId} for projectile", e.NewProjectile.EntityId);
                    _entityProjectile.Remove(e.NewProjectile.EntityId);
                }

                _entityProjectile.Add(e.NewProjectile.EntityId, _grenadeId++);
            };
            
            Parser.ProjectileLeft += (o, e) =>
            {
                _entityProjectile.Remove(e.NewProjectile.EntityId);
            };
            
            Parser.RoundOfficiallyEnd += (o, e) =>
            {
                if (!RoundData.Any())
                    return;
                    
                var currentRound = RoundData.Last();
                // Only molotov, incendiary and smoke events that hold a single position are closed
                // here, by repeating their first position at the official round end tick. Without
                // this they would have a start point but no end point for the round.
                foreach (var ge in currentRound.Value.GrenadeEvents.Where(ge => ge.ModelIndex is (int)EquipmentElement.Molotov or (int)EquipmentElement.Incendiary or (int)EquipmentElement.Smoke && ge.Positions.Count == 1))
                {
                    ge.Positions.Add(Parser.CurrentTick, ge.Positions.First().Value);
                }
            };

            Parser.SmokeNadeStarted += (o, e) =>
            {
                // The cloud's first position is its key: SmokeNadeEnded finds this record again by
                // comparing against that position.
                var grenadeEvent = GetGrenadeEvent(_grenadeId++);
                grenadeEvent.ModelIndex = (int)e.NadeType;
                grenadeEvent.Positions.Add(Parser.CurrentTick, new Vector3(e.Position.X, e.Position.Y, e.Position.Z));
            };
            
            Parser.SmokeNadeEnded += (o, e) =>
            {
                // No round records exist before the match starts, so there is nothing to close.
                if (!_matchAnalyzer.IsMatchStarted)
                    return;
                
                var round = _matchAnalyzer.CurrentRound;
                // Example: if round 7 has no record yet, round 6 is used instead; if round 1 is
                // missing this gives 0, which the next check skips.
                if (!RoundData.ContainsKey(round))
                {
                    round--;
                    Logger.Warning("Defaulting to round {Round} for SmokeNadeEnded", round);
                }

                if (round == 0)
                    return;
                
                // Picks the first event in the round whose starting position exactly equals the
                // end position, then appends the end tick as its closing point.
                var grenadeEvent = RoundData[round].GrenadeEvents.FirstOrDefault(ge =>
                    ge.Positions.FirstOrDefault().Value == new Vector3(e.Position.X, e.Position.Y, e.Position.Z));

                if (grenadeEvent != null)
                {
                    grenadeEvent.Positions.Add(Parser.CurrentTick, new Vector3(e.Position.X, e.Position.Y, e.Position.Z));
                }
                else
                {
                    Logger.Warning("Could not find starting grenade event for {e}", e);
                }
            };

            Parser.FireNadeStarted += (o, e) =>
            {
                var grenadeEvent = GetGrenadeEvent(_grenadeId++);
                grenadeEvent.ModelIndex = (int)e.NadeType;
                grenadeEvent.Positions.Add(Parser.CurrentTick, new Vector3(e.Position.X, e.Position.Y, e.Position.Z));
            };
            
            Parser.FireNadeEnded += (o, e) =>
            {
                // Unlike the smoke handler, there is no round fallback here, so when the current
                // round has no record the search runs over DiscardedRoundEvents.
                var roundData = GetCurrentRoundData();
                var grenadeEvent = roundData.GrenadeEvents.FirstOrDefault(ge =>
                    ge.Positions.FirstOrDefault().Value == new Vector3(e.Position.X, e.Position.Y, e.Position.Z));

                if (grenadeEvent != null)
                {
                    grenadeEvent.Positions.Add(Parser.CurrentTick, new Vector3(e.Position.X, e.Position.Y, e.Position.Z));
                }
                else
                {
                    Logger.Warning("Could not find starting grenade event for {e}", e);
                }
            };
            
            Parser.BombBeginPlant += (_, e) =>
            {
                // Plant, defuse, abort and explosion events record the bomb site, while the
                // begin-defuse and abort-defuse events record whether the defuser has a kit.
                AddBombEvent(BombEventType.BombPlanting, e.Player, bombSite: e.Site);
            };
            
            Parser.BombPlanted += (_, e) =>
            {
                AddBombEvent(BombEventType.BombPlanted, e.Player, bombSite: e.Site);
            };

            Parser.BombBeginDefuse += (_, e) =>
            {
                AddBombEvent(BombEventType.BombDefusing, e.Player, e.HasKit);
            };

            Parser.BombDefused += (_, e) =>
            {
                AddBombEvent(BombEventType.BombDefused, e.Player, bombSite: e.Site);
            };

            Parser.BombAbortPlant += (_, e) =>
            {
                AddBombEvent(BombEventType.BombPlantingCancelled, e.Player, bombSite: e.Site);
            };
            
            Parser.BombAbortDefuse += (_, e) =>
            {
                AddBombEvent(BombEventType.BombDefusingCancelled, e.Player, e.HasKit);
            };

            Parser.BombExploded += (_, e) =>
            {
                AddBombEvent(BombEventType.BombExploded, e.Player, bombSite: e.Site);
            };
        }

        private void PlayerPositionChanged(object sender, PlayerPositionChangedEventArgs e)
        {
            // Dead players and bots are skipped, so only living human players get movement
            // records.
            if (!e.Player.IsAlive || e.Player.IsBot())
                return;
            
            var roundMovements = GetPlayerRoundMovement(e.Player.SteamId);

            // Positions are keyed by tick, so a second update for the same player in one tick
            // throws and stops the parse instead of overwriting the first.
            if (roundMovements.Positions.ContainsKey(Parser.CurrentTick))
            {
                throw new Exception($"Invalid movement data in Tick: {Parser.CurrentTick}, Round: {_matchAnalyzer.CurrentRound}");
            }

            roundMovements.Positions.Add(Parser.CurrentTick, new System.Numerics.Vector3(e.Player.Position.X, e.Player.Position.Y, e.Player.Position.Z));
        }

        private void StatsAnalyzerOnPlayerKilledStats(object sender, PlayerKilledStatsEventArgs e)
        {
            // Kill stats come from the stats analyzer's event and are filed under whatever round
            // is current when it fires.
            GetCurrentRoundData().PlayerKilledEvents.Add(e);
        }

        private void PlayerViewDirectionChanged(object sender, PlayerViewDirectionChangedEventArgs e)
        {
            if (!e.Player.IsAlive || e.Player.IsBot())
                return;

            var roundMovements = GetPlayerRoundMovement(e.Player.SteamId);

            // Angles follow the same one-entry-per-tick rule as positions.
            if (roundMovements.Angles.ContainsKey(Parser.CurrentTick))
            {
                throw new Exception($"Invalid movement data in Tick: {Parser.CurrentTick}, Round: {_matchAnalyzer.CurrentRound}");
            }

            roundMovements.Angles.Add(Parser.CurrentTick, new Vector2(e.Player.ViewDirectionX, e.Player.ViewDirectionY));
        }

        private void ProjectilePositionChanged(object sender, ProjectilePositionChangedEventArgs e)
        {
            // Each update overwrites the class name and model index with the latest values and
            // appends the position for the current tick.
            var projectile = GetProjectile(e.Projectile.EntityId);
            projectile.ServerClassName = e.Projectile.ServerClassName;
            projectile.ModelIndex = e.Projectile.ModelIndex;
            projectile.Positions.Add(Parser.CurrentTick, new Vector3(e.Projectile.Position.X, e.Projectile.Position.Y, e.Projectile.Position.Z));
        }

        public override void TearDown()
        {
        }

        /* Helper Functions */

        public RoundData GetCurrentRoundData()
        {
            return GetRoundData(_matchAnalyzer.CurrentRound);
        }
        
        public RoundData GetRoundData(int round)
        {
            // Unknown rounds return the shared discard record, so callers never receive null.
            if (!RoundData.ContainsKey(round))
                return DiscardedRoundEvents;
            
            return RoundData[round];
        }
        
        public PlayerRoundMovement GetPlayerRoundMovement(long steamId)
        {
            var roundData = GetCurrentRoundData();
            
            // Lookup-or-create by linear scan; the new entry is appended and then found by the
            // First call below.
            if (roundData.RoundLocations.All(m => m.SteamId != steamId))
                roundData.RoundLocations.Add(new PlayerRoundMovement(steamId));

            return roundData.RoundLocations.First(r => r.SteamId == steamId);
        }

        public GrenadeEvent GetGrenadeEvent(int id)
        {
            var roundData = GetCurrentRoundData();
            
            // Same lookup-or-create pattern keyed by grenade id within the current round only, so
            // an id from an earlier round gets a fresh record here.
            if (roundData.GrenadeEvents.All(g => g.Id != id))
                roundData.GrenadeEvents.Add(new GrenadeEvent(id));

            return roundData.GrenadeEvents.First(g => g.Id == id);
        }

        public GrenadeEvent GetProjectile(int entityId)
        {
            var roundData = GetCurrentRoundData();
            // The Dictionary indexer throws KeyNotFoundException when the entity was not
            // registered by NewProjectile or was already removed by ProjectileLeft.
            var id = _entityProjectile[entityId];
            
            if (roundData.GrenadeEvents.All(g => g.Id != id))
                roundData.GrenadeEvents.Add(new GrenadeEvent(id));

            return roundData.GrenadeEvents.First(g => g.Id == id);
        }
        
        public void AddBombEvent(BombEventType type, Player p, bool? hasKit = null, char? bombSite = null)
        {
            // A null player gives a null SteamId through the null-conditional operator, and the
            // event is still recorded with the current tick.
            GetCurrentRoundData().BombEvents.Add(new BombEvent(Parser.CurrentTick, type, p?.SteamId, hasKit, bombSite));
        }
    }
}
