// Stands in for the game's server: the dream machine spin, drawn through RngEngine.GameEngine with the game's pay table.
using System;
using System.IO;
using System.Linq;
using RngEngine.GameEngine;
using RngEngine.GameEngine.Interfaces;

namespace Backend
{
    /// <summary>
    /// Spins Resources/Paytables/default.xml on line 1 with its own System.Random module, then
    /// decides and grants the prize as RNGPrizeHelper does for a local spin.
    /// </summary>
    public sealed class SlotSpin : IRngModule
    {
        private static readonly int[] DressByWorld = { 2, 7, 6, 4, 8, 9, 10, 11, 12, 13, 14, 15, 19, 20, 21, 22, 23, 24, 25 };
        private static readonly int[] HeadByWorld = { 2, 6, 5, 4, 8, 9, 10, 11, 12, 13, 14, 15, 19, 20, 21, 22, 24, 25, 26 };
        private static readonly string PayTablePath = Path.Combine(AppContext.BaseDirectory, "Resources", "Paytables", "default.xml");

        private readonly Random random = new Random();
        private readonly GameEngine engine;

        public SlotSpin()
        {
            engine = new GameEngine(new IRngModule[] { this }, Key);
        }

        public string Key
        {
            get { return "server-random"; }
        }

        public int[] GetRandomNumber(RngRequest request, PayTable payTable)
        {
            return payTable.Matrix.Select(strip => random.Next(strip.Length)).ToArray();
        }

        public long GetHealthcheckRandomNumber()
        {
            return random.Next();
        }

        /// <summary>
        /// Takes the spin cost, grants the prize and answers as SlotManager reads it: prize fields
        /// null when not won, FlowerDust the balance after.
        /// </summary>
        public object Spin(UserState u)
        {
            u.FlowerDust -= GameServer.SpinCost;
            RngResponse response = engine.GenerateResult(new RngRequest(PayTablePath, new[] { 1 }, 1, null));
            int[] symbols = response.Matrix.Select(column => column[0]).ToArray();
            int win = (int)response.TotalWin;
            int? texture = null, head = null, body = null, extra = null, dust = null, boost = null, amount = null;
            Action<int> forceBoost = id => { symbols = new[] { 3, 2, 3 }; boost = id; amount = 5; body = head = null; };
            if (!u.Body.Contains(2))
            {
                // The first spins give the guide boost, then body 2, until the player owns body 2.
                if (u.BoostCount(GameServer.ExtendedGuide) <= 2)
                {
                    forceBoost(GameServer.ExtendedGuide);
                }
                else
                {
                    symbols = new[] { 1, 1, 1 };
                    body = 2;
                }
            }
            else if (win == 15000)
            {
                extra = 0;
            }
            else if (win == 14000)
            {
                body = Pick(DressByWorld, u);
                if (u.Body.Contains(body.Value))
                {
                    forceBoost(GameServer.ExtraMoves);
                }
            }
            else if (win == 13000)
            {
                head = Pick(HeadByWorld, u);
                if (u.Head.Contains(head.Value))
                {
                    forceBoost(GameServer.LargeBucket);
                }
            }
            else if (win == 12000)
            {
                texture = 0;
            }
            else if (win > 99)
            {
                dust = win;
                symbols = symbols.Select(s => s == 3 ? 1 : s).ToArray();
            }
            else if (win > 0)
            {
                boost = new[] { GameServer.ExtendedGuide, GameServer.ExtraMoves, GameServer.LargeBucket }[random.Next(3)];
                amount = win;
            }
            if (head != null)
            {
                UserState.Own(u.Head, head.Value);
            }
            if (body != null)
            {
                UserState.Own(u.Body, body.Value);
            }
            if (extra != null)
            {
                UserState.Own(u.Extra, extra.Value);
            }
            if (boost != null)
            {
                u.AddBoost(boost.Value, amount.Value);
            }
            u.FlowerDust += dust ?? 0;
            return new
            {
                Symbols = symbols, u.FlowerDust, Texture = texture, Head = head, Body = body, Extra = extra,
                DustWin = dust, GiftId = (long?)null, Boost = boost, BoostAmount = amount
            };
        }

        private int Pick(int[] byWorld, UserState u)
        {
            return byWorld[Math.Min(byWorld.Length - 1, random.Next(0, u.MaxWorldUnlocked))];
        }
    }
}
