/*
 * On each scene load, disables any DawnOwl and StarCounter found, then shows every ISeasonal
 * component when the local time lies strictly between two dates parsed in Awake, and hides them
 * otherwise. Outside the period the owl is re-enabled, while the star counter stays disabled
 * either way.
 */
using System;
using Assets.Cysavan.AdventureFramework.SeasonalEvents;
using System.Linq;
using UnityEngine;

namespace Assets.Cysavan.AdventureFramework.SeasonalEvents
{
    public class SeasonalEventRange : SweetMonoBehaviour
    {
        public string StartDate;
        public string EndDate;

        private DateTime startDate;
        private DateTime endDate;

        void Awake()
        {
            // On a failed parse TryParse leaves the field at DateTime.MinValue, so the range check
            // below then treats the matching bound as that value.
            if(!DateTime.TryParse(StartDate, out startDate)) Debug.LogError("Invalid StartDate: " + StartDate);
            if (!DateTime.TryParse(EndDate, out endDate)) Debug.LogError("Invalid EndDate: " + EndDate);
        }
        void OnLevelWasLoaded(int i)
        {
            var owl = FindObjectOfType<DawnOwl>();
            if (owl) owl.enabled = false;
            var star = FindObjectOfType<StarCounter>();
            if (star) star.enabled = false;

            // GetComponent returns the first ISeasonal on an object, so an object with several
            // MonoBehaviours yields it once per behaviour and gets Show or Hide more than once.
            var seasonalComponents =  from mb in FindObjectsOfType<MonoBehaviour>()
                                select mb.GetComponent(typeof(ISeasonal)) as ISeasonal
                                into c where c != null select c;
            if (IsDuringSeasonalPeriod(DateTime.Now))
            {
                foreach (var c in seasonalComponents)
                {
                    c.Show();
                }
            }
            else
            {
                foreach (var c in seasonalComponents)
                {
                    c.Hide();
                }
                // restore owl
                if(owl) owl.enabled=true;
            }

        }
        bool IsDuringSeasonalPeriod(DateTime date)
        {
            // Both bounds are exclusive, so a time exactly at start or end counts as outside the
            // period.
            return date > startDate && date < endDate;
        }
    }
}
