/*
 * Remembers, per item id, the count the player last saw and the current count. It stores them as
 * JSON in PlayerPrefs so an item can be flagged as new when its count goes from zero to positive.
 * Each record's key joins a fixed prefix, the category, the item id and the profile id, so records
 * of different profiles stay apart. Save reads the existing record first so it can keep its
 * last-seen count. Until SetProfileId is called, the key has no profile part.
 */
using UnityEngine;

namespace Client.Lobby
{
    public class MarkerItemsInfo
    {
        public enum Category
        {
            Skills = 0,
        }

        public struct Info : IMarkerItemInfo
        {
            InfoState state;

            public InfoState GetState()
            {
                return state;
            }

            public void SetState(InfoState state)
            {
                this.state = state;
            }

            public int Id
            {
                get
                {
                    return state.id;
                }
            }

            public float LastCount
            {
                get
                {
                    return state.lastCount;
                }
            }

            public float CurrentCount
            {
                get
                {
                    return state.currentCount;
                }
            }

            public bool IsNew
            {
                get
                {
                    // New means the count last seen was zero and the current count is above zero.
                    return LastCount == 0 && CurrentCount > 0;
                }
            }
        }

        [System.Serializable]
        public struct InfoState
        {
            public int id;
            public float lastCount;
            public float currentCount;
        }

        private static string savePath = "markerItemsInfo";
        Category category;
        string profileId;

        public MarkerItemsInfo(Category category)
        {
            this.category = category;
        }

        public void SetProfileId(string profileId)
        {
            this.profileId = profileId;
        }

        /// <summary>
        /// With overriteLastCount false, the stored last-seen count is kept and only the current
        /// count changes, so an item stays new until a save passes true.
        /// </summary>
        public void Save(int id, float count, bool overriteLastCount)
        {
            var lastInfo = Load(id);
            
            float lastCount = overriteLastCount ? count : lastInfo.LastCount;
            string path = GetSavePath(id);

            var state = new InfoState()
            {
                id = id, 
                lastCount = lastCount,
                currentCount = count
            };
            string saveJson = JsonUtility.ToJson(state);

            PlayerPrefs.SetString(path, saveJson);
        }

        public Info Load(int id)
        {
            // A missing key reads as an empty string, giving an Info whose id and both counts are
            // zero.
            string savedJson = PlayerPrefs.GetString(GetSavePath(id));
            Info info = new Info();
            if (!string.IsNullOrEmpty(savedJson))
            {
                InfoState state = JsonUtility.FromJson<InfoState>(savedJson);
                info.SetState(state);
            }

            return info;
        }

        string GetSavePath(int id)
        {
            // Example: category Skills, id 5 and profile "abc" give the key
            // "markerItemsInfoSkills5abc".
            return $"{savePath}{category.ToString()}{id.ToString()}{profileId}";
        }
    }
}
