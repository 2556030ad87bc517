/*
 * Checks that a seasonal prop is active only while the current time lies between an event range's
 * start and end dates, and that an unreadable end date hides it and is logged. It also checks that
 * the DawnOwl component is switched off while an event runs.
 */
using System;
using Assets.Cysavan.AdventureFramework.SeasonalEvents;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.World
{
    public class SeasonalEventTests
    {
        [Fact]
        public void APropShowsOnlyWhileTheEventRuns()
        {
            GameHost.Start();
            DawnOwl owl = new GameObject("DawnOwl").AddComponent<DawnOwl>();

            GameObject inside = Scene(DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1));
            Assert.True(inside.activeSelf);
            Assert.False(owl.enabled);

            GameObject outside = Scene(DateTime.Now.AddDays(-10), DateTime.Now.AddDays(-1));
            Assert.False(outside.activeSelf);
            // The same owl follows the latest range sent the scene-loaded message: off for one
            // that is running, back on for one that has ended.
            Assert.True(owl.enabled);

            GameObject unreadable = Scene(DateTime.Now.AddDays(-1), "next winter");
            Assert.False(unreadable.activeSelf);
            Assert.Contains(GameHost.Log, line => line.Contains("Invalid EndDate: next winter"));
        }

        /// <summary>The event's range and its prop as a scene holds them, then the scene-loaded message the engine sends them; returns the prop.</summary>
        private static GameObject Scene(DateTime start, object end)
        {
            GameObject holder = new GameObject("SeasonalEvent");
            holder.SetActive(false);
            SeasonalEventRange range = holder.AddComponent<SeasonalEventRange>();
            range.StartDate = start.ToString("s");
            // Dates are stored as sortable "s" strings; a non-DateTime end is stored as given,
            // which supplies range text that cannot be parsed.
            range.EndDate = end is DateTime d ? d.ToString("s") : (string)end;
            holder.SetActive(true);
            GameObject prop = new GameObject("Pumpkin");
            prop.AddComponent<SeasonalProp>();

            holder.SendMessage("OnLevelWasLoaded", 2);
            return prop;
        }
    }
}
