/*
 * Loads achievement definitions from an XML file and turns game events into named integer
 * counters. Setup reads schemes, then rules, then timers, then resetters, and each later loader
 * indexes dictionaries filled by an earlier one. ProcessEvent takes an event name that matches a
 * scheme name and lets each rule of that scheme test the event data. On a match it raises the
 * rule's counter, pushes the rule's timers, zeroes the counters the rule resets and publishes an
 * AchievementUpdateEvent. Update ticks every timer once per second of game time so old hits
 * expire, and the Get, Set and Increase methods read or change counters from outside.
 */
namespace Game.Services {
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using UnityEngine;
    using uFrame.Kernel;
    using Game.Utils;
    using Object = UnityEngine.Object;

    class AchievementService : SystemServiceMonoBehavior {
        private XmlDocument m_Document;

        /// <summary>
        /// Countdown in seconds to the next timer tick; Update subtracts frame time and refills it
        /// from m_TimersUpdateMax.
        /// </summary>
        float m_TimersUpdate = 1f;
        float m_TimersUpdateMax = 1f;

        /// <summary>
        /// Maps a rule name to the counter names that are set back to zero each time that rule
        /// matches.
        /// </summary>
        Dictionary<string, List<string>> m_Resetters = new Dictionary<string, List<string>>();

        List<RuleTimer> m_AllTimers = new List<RuleTimer>();
        /// <summary>
        /// Per-rule timer lists; m_AllTimers holds the same RuleTimer objects for the periodic tick
        /// and the lookups by name.
        /// </summary>
        Dictionary<string, List<RuleTimer>> m_Timers = new Dictionary<string, List<RuleTimer>>();

        /// <summary>
        /// One counter table keyed by both rule names and timer names, so a timer whose name equals
        /// a rule's name shares that rule's counter.
        /// </summary>
        Dictionary<string, int> m_Counters = new Dictionary<string, int>();

        /// <summary>
        /// Maps a scheme name to its compiled rules; ProcessEvent uses the incoming event name as
        /// the key here.
        /// </summary>
        Dictionary<string, List<Rule>> m_SchemeToRules = new Dictionary<string, List<Rule>>();
        Dictionary<string, Rule> m_Rules = new Dictionary<string, Rule>();
        Dictionary<string, Scheme> m_Schemes = new Dictionary<string, Scheme>();

        public override void Setup() {
            base.Setup();

            m_Document = new XmlDocument();
            // With no resolver, external resources referenced by the XML are not fetched while
            // loading.
            m_Document.XmlResolver = null;
            m_Document.Load(PathUtils.GetPath("data/achievements.xml"));

            // Order matters: rules look up their scheme, and timers index the per-rule lists that
            // LoadRules creates, so a timer naming an unknown rule throws KeyNotFoundException.
            LoadSchemes();
            LoadRules();
            LoadTimers();
            LoadResetters();
        }

        public void Update() {
            // Time.deltaTime is scaled game time, so ticks come faster when Time.timeScale is
            // raised and stop while it is zero.
            m_TimersUpdate -= Time.deltaTime;

            if (m_TimersUpdate <= 0) {
                m_TimersUpdate = m_TimersUpdateMax;
                // Each RuleTimer.Update drops at most one expired timestamp, so this one-second
                // tick limits how fast stale hits leave a timer.
                for (int i = 0; i < m_AllTimers.Count; i++) {
                    m_AllTimers[i].Update();
                }
            }
        }

        public void LoadResetters() {
            XmlNodeList list = m_Document.DocumentElement.SelectNodes("resets/reset");

            for (int i = 0; i < list.Count; i++) {
                string ruleName = list[i].GetStringAttribute("rule", string.Empty);

                List<string> resets = new List<string>();

                XmlNodeList counters = (list[i].SelectNodes("counter"));

                for (int j = 0; j < counters.Count; j++) {
                    resets.Add(counters[j].GetStringAttribute("name", string.Empty));
                }

                // Dictionary.Add throws ArgumentException if two reset entries name the same rule.
                m_Resetters.Add(ruleName, resets);
            }
        }

        public void LoadSchemes() {
            XmlNodeList list = m_Document.DocumentElement.SelectNodes("schemes/scheme");

            for (int i = 0; i < list.Count; i++) {
                string name = list[i].GetStringAttribute("name", string.Empty);
                Scheme scheme = new Scheme(list[i]);

                // A repeated scheme name throws ArgumentException from Add.
                m_Schemes.Add(name, scheme);
                m_SchemeToRules.Add(name, new List<Rule>());
            }
        }

        public void LoadRules() {
            XmlNodeList list = m_Document.DocumentElement.SelectNodes("rules/rule");

            for (int i = 0; i < list.Count; i++) {
                string name = list[i].GetStringAttribute("name", string.Empty);
                string schemeName = list[i].GetStringAttribute("scheme", string.Empty);
                string defaultCount = list[i].GetStringAttribute("defaultCount", string.Empty);

                // The rule's scheme must already be loaded; an unknown or missing scheme attribute
                // throws KeyNotFoundException.
                var scheme = m_Schemes[schemeName];
                var rule = scheme.CompileRule(list[i], name);

                m_Rules.Add(name, rule);
                m_SchemeToRules[schemeName].Add(rule);

                // A counter starts at defaultCount when one is given, or at zero otherwise;
                // defaultCount="3" starts it at 3. Int32.Parse throws on non-numeric text, and an
                // existing entry is left unchanged.
                if (!m_Counters.ContainsKey(name)) {
                    if (!string.IsNullOrEmpty(defaultCount)) {
                        m_Counters.Add(name, Int32.Parse(defaultCount));
                    }
                    else {
                        m_Counters.Add(name, 0);
                    }
                }

                // Every rule gets a timer list, even an empty one, so ProcessEvent can index
                // m_Timers by any rule name without a check.
                m_Timers.Add(name, new List<RuleTimer>());
            }
        }

        public void LoadTimers() {
            XmlNodeList list = m_Document.DocumentElement.SelectNodes("timers/timer");

            for (int i = 0; i < list.Count; i++) {
                string name = list[i].GetStringAttribute("name", string.Empty);
                string rule = list[i].GetStringAttribute("rule", string.Empty);
                string timeout = list[i].GetStringAttribute("timeout", string.Empty);
                string count = list[i].GetStringAttribute("count", string.Empty);

                // The timeout attribute is in seconds and RuleTimer works in milliseconds, so
                // timeout="10" becomes 10000. Both attributes must be integer text, or Parse
                // throws.
                var t = new RuleTimer(name, Int64.Parse(timeout)*1000, Int32.Parse(count));

                m_Timers[rule].Add(t);
                m_AllTimers.Add(t);

                // A timer counter starts at zero unless a rule with the same name already created
                // the entry.
                if (!m_Counters.ContainsKey(name))
                {
                    m_Counters.Add(name, 0);
                }
            }
        }

        public void ProcessEvent(string eventName, object[] data) {
            // Event names that match no scheme are ignored.
            if (m_SchemeToRules.ContainsKey(eventName)) {
                var rules = m_SchemeToRules[eventName];
                for (int j = 0; j < rules.Count; j++) {
                    if (rules[j].CheckEvent(data)) {
                        // This counter exists because LoadRules created one for every rule.
                        m_Counters[rules[j].name]++;

                        for (int i = 0; i < m_Timers[rules[j].name].Count; i++) {
                            // Push returns true once the timer has gathered its required number of
                            // hits, and then the timer's own counter rises by one. For example, a
                            // timer with count 3 adds one on the third matching event that falls
                            // inside its timeout.
                            if (m_Timers[rules[j].name][i].Push()) {
                                m_Counters[m_Timers[rules[j].name][i].name]++;
                            }
                        }

                        if (m_Resetters.ContainsKey(rules[j].name)) {
                            // Resets run after this rule's own increment and its timer pushes, so
                            // a rule listed as resetting its own counter leaves that counter at
                            // zero.
                            for (int i = 0; i < m_Resetters[rules[j].name].Count; i++) {
                                m_Counters[m_Resetters[rules[j].name][i]] = 0;
                            }
                        }

                        // One update event is published for each matching rule, so a single
                        // incoming event can publish several times.
                        Publish(new AchievementUpdateEvent());
                    }
                }
            }
        }

        /// <summary>
        /// Linear search by timer name; IsTimer, GetTimerSeconds and GetTimerCount all act on the
        /// first timer with that name.
        /// </summary>
        public bool IsTimer(string ev) {
            for (int i = 0; i < this.m_AllTimers.Count; i++) {
                if(this.m_AllTimers[i].name == ev) return true;
            }
            return false;
        }

        public int GetTimerSeconds(string ev) {
            for (int i = 0; i < this.m_AllTimers.Count; i++) {
                if(this.m_AllTimers[i].name == ev){
                    // Returns the timeout in whole seconds; an unknown name yields 0, and
                    // GetTimerCount does the same.
                    return this.m_AllTimers[i].GetSeconds();
                }
            }
            return 0;
        }

        public int GetTimerCount(string ev) {
            for (int i = 0; i < this.m_AllTimers.Count; i++) {
                if(this.m_AllTimers[i].name == ev){
                    return this.m_AllTimers[i].GetCount();
                }
            }
            return 0;
        }

        public int GetCount(string ev) {
            int res = 0;
            // TryGetValue leaves res at 0 when the name is unknown, so a missing counter reads as
            // zero.
            this.m_Counters.TryGetValue(ev, out res);

            return res;
        }

        public void SetRealtimeCounter(string counter, int value) {
            // The indexer adds the counter if it is not there yet, whereas ProcessEvent only
            // touches names created at load.
            this.m_Counters[counter] = value;
            Publish<AchievementUpdateEvent>(new AchievementUpdateEvent());
        }

        public void IncreaseRealtimeCounter(string counter, int value) {
            // An unknown counter starts at zero before the increment, so a first call with value 5
            // leaves it at 5.
            if(!this.m_Counters.ContainsKey(counter)) this.m_Counters[counter] = 0;
            this.m_Counters[counter] += value;
            Publish<AchievementUpdateEvent>(new AchievementUpdateEvent());
        }
    }
}
