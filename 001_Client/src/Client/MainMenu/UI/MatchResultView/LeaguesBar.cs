/*
 * Animates the post-match rating bar: it winds the score back by the match's delta, reveals its
 * parts one by one, then fills the bar toward the final score while particles follow the fill
 * edge. When the score leaves the current league's bounds it enters a highlight state that swaps
 * league icons, reports the new rank and league through onLeagueReceived and goes idle; the owner
 * then calls PlayAnim again to continue filling. Update must run every frame and drives both the
 * reveal sequence and the state machine. Skip jumps straight to the final score and raises
 * onAnimationFinished.
 */
using UnityEngine;
using Client.MainMenu.UI;
using Client.UI;
using Client.Lobby;

namespace Client.MainMenu.UI.MatchResultView
{
    class LeaguesBar
    {
        /// <summary>
        /// Inner bar that draws the fill and the main icons; this class sets its value and reads it
        /// back to place the particles.
        /// </summary>
        Client.MainMenu.UI.LeaguesBar bar;

        ITextMeshProUGUIAdapter curScoreLabel;
        ITextMeshProUGUIAdapter difScoreLabel;
       
        Animation iconsSwapAnim;

        const string leagueIncreaseAnim = "LeagueIncrease";
        const string leagueDecreaseAnim = "LeagueDecrease";

        /// <summary>
        /// Scrollbar width in local units, used to map the bar value onto a particle x position.
        /// </summary>
        float width;

        GameObject progressParticleObj;
        GameObject regressParticleObj;
        ParticleSystem[] progressParticles;
        ParticleSystem[] regressParticles;

        ParticleController leftLeagueParticle;
        ParticleController rightLeagueParticle;

        LeagueIcon maskIconLeft;
        LeagueIcon maskIconRight;

        LeagueIcon animIconLeft;
        LeagueIcon animIconRight;

        Transform animIconLeftTransform;
        Transform animIconRightTransform;

        /// <summary>
        /// Idle waits for PlayAnim, DelayAfterShown pauses 0.2 s after the reveal, FillAnimation
        /// moves the score, HighlightAnimation runs the 5 s league-change sequence.
        /// </summary>
        enum State
        {
            Idle,
            FillAnimation,
            HighlightAnimation,
            DelayAfterShown
        }

        public bool IsShown { get; private set; }

        State state;

        RatingSystemInfo internalInfo;
        LeagueInfo currentLeagueInfo;
        const float delayAfterShown = 0.2f;
        const float highlightLength = 5;
        float pauseFinishTime;
        bool showAnimPlaying;
        const float showAnimsDelay = 0.5f;
        float nextShowAnimTime;

        bool iconParticlesPlayed = false;

        /// <summary>
        /// Revealed in array order by UpdateShowAnim, one every showAnimsDelay seconds.
        /// </summary>
        GameObject[] showAnimObjects;

        public LeagueReceivedAction onLeagueReceived;

        public System.Action onAnimationFinished;


        /// <summary>
        /// Every child is looked up by a fixed path, so the prefab hierarchy must match these
        /// names. The top-level main and mask icons feed the inner bar; the BlickMask icons and the
        /// ForAnim copies are used only for the league-change animation.
        /// </summary>
        public LeaguesBar(Transform transform)
        {
            var maskIconLeft = UiExtensions.FindChildComponent<GameClient.UI.MainMenu.DownloadableIcon>(transform, "CurLeagueBgImgFill/Mask/IconImgFill/Image");
            var maskIconRight = UiExtensions.FindChildComponent<GameClient.UI.MainMenu.DownloadableIcon>(transform, "NextLeagueBgImgFill/Mask/IconImgFill/Image");
            var mainIconLeft = UiExtensions.FindChildComponent<GameClient.UI.MainMenu.DownloadableIcon>(transform, "CurLeagueBgImgFill/Image");
            var mainIconRight = UiExtensions.FindChildComponent<GameClient.UI.MainMenu.DownloadableIcon>(transform, "NextLeagueBgImgFill/Image");

            var leftIcon = new LeagueIcon(maskIconLeft, mainIconLeft);
            var rightIcon = new LeagueIcon(maskIconRight, mainIconRight);
            bar = new Client.MainMenu.UI.LeaguesBar(transform, leftIcon, rightIcon);

            curScoreLabel = UiExtensions.FindChildComponent<ITextMeshProUGUIAdapter>(transform, "Texts/CurScoreLabel");
            difScoreLabel = UiExtensions.FindChildComponent<ITextMeshProUGUIAdapter>(transform, "Scrollbar/Handle/DifScoreLabel");
            width = (UiExtensions.FindChildComponent<RectTransform>(transform, "Scrollbar")).sizeDelta.x;
            
            progressParticleObj = transform.Find("Scrollbar/ProgressParticle").gameObject;
            regressParticleObj = transform.Find("Scrollbar/RegressParticle").gameObject;
            progressParticles = progressParticleObj.GetComponentsInChildren<ParticleSystem>();
            regressParticles = regressParticleObj.GetComponentsInChildren<ParticleSystem>();
            // Particles start stopped and parked away from the bar.
            SetActiveParticles(progressParticles, false);
            SetActiveParticles(regressParticles, false);

            showAnimObjects = new GameObject[4];
            showAnimObjects[0] = transform.Find("CurLeagueBgImgFill").gameObject;
            showAnimObjects[1] = transform.Find("NextLeagueBgImgFill").gameObject;
            showAnimObjects[2] = transform.Find("Scrollbar").gameObject;
            showAnimObjects[3] = transform.Find("Texts").gameObject;

            rightLeagueParticle = UiExtensions.FindChildComponent<ParticleController>(transform, "NextLeagueBgImgFill/LeagueProgress");
            leftLeagueParticle = UiExtensions.FindChildComponent<ParticleController>(transform, "CurLeagueBgImgFill/LeagueRegress");

            iconsSwapAnim = transform.GetComponent<Animation>();
            this.maskIconLeft = new LeagueIcon(UiExtensions.FindChildComponent<GameClient.UI.MainMenu.DownloadableIcon>(transform, "CurLeagueBgImgFill/BlickMaskFill/BlickMask"));
            this.maskIconRight = new LeagueIcon(UiExtensions.FindChildComponent<GameClient.UI.MainMenu.DownloadableIcon>(transform, "NextLeagueBgImgFill/BlickMaskFill/BlickMask"));
            animIconLeftTransform = transform.Find("ForAnim/CurLeagueBgImgFill");
            animIconRightTransform = transform.Find("ForAnim/NextLeagueBgImgFill");

            var mainIconLeftAnim = UiExtensions.FindChildComponent<GameClient.UI.MainMenu.DownloadableIcon>(transform, "ForAnim/CurLeagueBgImgFill/Image"); ;
            var maskIconLeftAnim = UiExtensions.FindChildComponent<GameClient.UI.MainMenu.DownloadableIcon>(transform, "ForAnim/CurLeagueBgImgFill/Mask/IconImgFill/Image"); ;
            var mainIconRightAnim = UiExtensions.FindChildComponent<GameClient.UI.MainMenu.DownloadableIcon>(transform, "ForAnim/NextLeagueBgImgFill/Image"); ;
            var maskIconRightAnim = UiExtensions.FindChildComponent<GameClient.UI.MainMenu.DownloadableIcon>(transform, "ForAnim/NextLeagueBgImgFill/Mask/IconImgFill/Image"); ;

            animIconLeft = new LeagueIcon(maskIconLeftAnim, mainIconLeftAnim);
            animIconRight = new LeagueIcon(maskIconRightAnim, mainIconRightAnim);
        }

        /// <summary>
        /// Null info leaves the previous state untouched. Otherwise it works on a clone, so the
        /// caller's object is not changed, and winds the score back to its pre-match value.
        /// Example: score 120 and delta +30 start the bar at 90 with speed 10 points per second, so
        /// a full fill takes fillAnimTime (3 s).
        /// </summary>
        public void Init(RatingSystemInfo info)
        {
            if (info == null)
            {
                return;
            }
            internalInfo = info.Clone();
            finalScore = info.score;
            increase = info.scoreDelta > 0;
            internalInfo.score -= internalInfo.scoreDelta;
            // League bounds come from the wound-back score, before the clamp below.
            currentLeagueInfo = internalInfo.GetCurrentLeagueInfo();
            // A negative starting score is clamped to 0, and finalScore is shifted by the same
            // amount.
            if (internalInfo.score < 0)
            {
                finalScore -= internalInfo.score;
                internalInfo.score = 0;
            }
            speed = info.scoreDelta / fillAnimTime;
            InitBar(internalInfo);
            SetLabels((int)internalInfo.score, (int)internalInfo.scoreDelta );
        }

        public void PlayAnim()
        {
            // Runs only after the reveal has finished, while idle, with Init data and some delta
            // left, so the owner can call it every frame and repeats do nothing.
            if (!IsShown || state != State.Idle || internalInfo == null || internalInfo.scoreDelta == 0 )
            {
                return;
            }
            SetState(State.FillAnimation);
        }

        #region Logic

        /// <summary>
        /// The reveal sequence advances independently of the state machine.
        /// </summary>
        public void Update()
        {
            UpdateShowAnim();

            switch (state)
            {
                case State.Idle:
                    break;
                case State.FillAnimation:
                    UpdateFillAnimation();
                    break;
                case State.HighlightAnimation:
                    UpdateHighlightAnimation();
                    break;
                case State.DelayAfterShown:
                    UpdateDelayAfterShown();
                    break;
            }
        }

        /// <summary>
        /// finalScore is where the fill ends, increase is the sign of the original delta, and speed
        /// carries the same sign as the delta.
        /// </summary>
        float finalScore;
        bool increase;
        float speed;
        const float fillAnimTime = 3;
        /// <summary>
        /// Each frame moves dt * speed of the remaining delta into the score. Example: delta 30,
        /// speed 10, dt 0.1 leaves delta 29 and adds 1 to the score. Once the remaining delta
        /// reaches or passes zero the score snaps to finalScore, so rounding never leaves it short.
        /// </summary>
        void UpdateFillAnimation()
        {
            float delta = internalInfo.scoreDelta;
            internalInfo.scoreDelta -= Time.deltaTime * speed;
            if (increase ? internalInfo.scoreDelta <= 0 : internalInfo.scoreDelta >= 0)
            {
                internalInfo.scoreDelta = 0;
                internalInfo.score = finalScore;
            }
            else
            {
                internalInfo.score += delta - internalInfo.scoreDelta;
            }

            SetLabels((int)internalInfo.score, (int)internalInfo.scoreDelta);

            bar.SetValue(internalInfo.score, currentLeagueInfo);
            SetParticlesPosition(bar.GetValue());


            // A negative maxPoints means the league has no upper bound. Leaving the range starts
            // the highlight and switches currentLeagueInfo to the new league; the remaining delta
            // is kept, so filling resumes on the next PlayAnim.
            if ((((int)internalInfo.score > currentLeagueInfo.maxPoints) && currentLeagueInfo.maxPoints >= 0 )
                || (int)internalInfo.score < currentLeagueInfo.minPoints)
            {
                SetState(State.HighlightAnimation);
                currentLeagueInfo = internalInfo.GetCurrentLeagueInfo();
            }
            else
            {
                if (internalInfo.scoreDelta == 0)
                {
                    SetState(State.Idle);
                }
            }
        }

        /// <summary>
        /// pauseFinishTime is 5 s ahead, so the increase branch fires 2 s into the highlight (under
        /// 3 s left) and the decrease branch after 0.2 s (under 4.8 s left). It runs once, redraws
        /// the bar for the new league and ends this frame.
        /// </summary>
        void UpdateHighlightAnimation()
        {
            if(!iconParticlesPlayed && ((increase && (pauseFinishTime - Time.time) < fillAnimTime)
                                   || (!increase && (pauseFinishTime - Time.time) < 4.8f)))
            {
                if (increase)
                {
                    rightLeagueParticle.Play();
                }
                InitBar(internalInfo);
                iconParticlesPlayed = true;
                return;
            }
            // At the end the new rank and league numbers are reported; going Idle here raises
            // onAnimationFinished only if no delta is left.
            if (Time.time >= pauseFinishTime)
            {
                RatingSystemInfo.UserRatingDetails details = internalInfo.GetUserRatingDetails();
                if (onLeagueReceived != null)
                {
                    onLeagueReceived(details.currentRankNum, details.currentLeagueNum);
                }
                SetState(State.Idle);
            }
        }

        /// <summary>
        /// After the 0.2 s pause, plays the rating sound and starts filling.
        /// </summary>
        void UpdateDelayAfterShown()
        {
            if(Time.time >= pauseFinishTime)
            {
                MainMenuAudioManager.PlayRatingChange();
                SetState(State.FillAnimation);
            }
        }

        void SetLabels(int score, int scoreDelta)
        {
            // Example: +30 shows "+30", -5 shows "-5", 0 shows nothing.
            difScoreLabel.Text = scoreDelta > 0 ? "+" + scoreDelta.ToString() : (scoreDelta < 0 ? scoreDelta.ToString() : string.Empty);
            curScoreLabel.Text = score.ToString();
        }

        /// <summary>
        /// Particles run only while filling or in the pre-fill pause: progress for a positive
        /// remaining delta, regress for a negative one. Every other state stops both.
        /// </summary>
        void SetState(State state)
        {
            SetActiveParticles(progressParticles, (state == State.FillAnimation || state == State.DelayAfterShown) && internalInfo.scoreDelta > 0);
            SetActiveParticles(regressParticles, (state == State.FillAnimation || state == State.DelayAfterShown) && internalInfo.scoreDelta < 0);

            if (state == State.HighlightAnimation)
            {
                pauseFinishTime = Time.time + highlightLength;
                iconParticlesPlayed = false;

                // InitBar has not yet run for the new league, so these icons use the bar's rating
                // details as they stood before the league change.
                animIconLeft.LoadIcon(bar.CurrentUserRatingDetails.currentRankNum, bar.CurrentUserRatingDetails.currentLeagueNum, true);
                animIconRight.LoadIcon(bar.CurrentUserRatingDetails.nextRankNum, bar.CurrentUserRatingDetails.nextLeagueNum, true);

                if (increase)
                {
                    iconsSwapAnim.Play(leagueIncreaseAnim);
                }
                else
                {
                    iconsSwapAnim.Play(leagueDecreaseAnim);
                }
            }
            else if (state == State.Idle && internalInfo.scoreDelta == 0)
            {
                if(onAnimationFinished != null)
                {
                    onAnimationFinished();
                }
            }
            else
            {
                if(state == State.DelayAfterShown)
                {
                    // Also places the particles at the current fill edge before they start.
                    pauseFinishTime = Time.time + delayAfterShown;
                    SetParticlesPosition(bar.GetValue());
                }
            }
            this.state = state;
        }

        void SetParticlesPosition(float value)
        {
            // Maps the bar value onto the scrollbar: 0 gives -width/2 and 1 gives +width/2, the
            // two edges of a bar centered on its pivot.
            float pos = (value) * width - width * 0.5f;
            Transform progressParticleTransform = progressParticleObj.transform;
            Transform regressParticleTransform = regressParticleObj.transform;
            Vector3 localPosition = new Vector3(pos, 0, -1);
            regressParticleTransform.localPosition = localPosition;
            progressParticleTransform.localPosition = localPosition;
        }

        /// <summary>
        /// An empty array is ignored. Stopping also moves the first particle's parent to -2000 on
        /// every axis; starting leaves it there, and SetParticlesPosition places it again.
        /// </summary>
        void SetActiveParticles(ParticleSystem[] particles, bool active)
        {
            if (particles.Length == 0)
            {
                return;
            }
            if(!active)
            {
                particles[0].transform.parent.localPosition = new Vector3(-2000, -2000, -2000);
            }
            for(int i = 0; i < particles.Length; i++)
            {
                if(active)
                {
                    particles[i].Play(true);
                }
                else
                {
                    particles[i].Stop(true);
                }
            }
        }
        #endregion

        #region ShowAnim
        /// <summary>
        /// The first call after Show activates the first hidden object at once, and each later one
        /// waits showAnimsDelay. Objects already active are passed over, so a fully active set
        /// finishes at once.
        /// </summary>
        void UpdateShowAnim()
        {
            if(!showAnimPlaying || Time.time < nextShowAnimTime)
            {
                return;
            }
            for (int i = 0; i < showAnimObjects.Length; i++)
            {
                if(!showAnimObjects[i].activeSelf)
                {
                    showAnimObjects[i].SetActive(true);
                    nextShowAnimTime = Time.time + showAnimsDelay;
                    return;
                }
            }
            //End of anim.
            showAnimPlaying = false;
            // IsShown gates PlayAnim; without Init data the bar stays idle instead of entering the
            // pre-fill pause.
            IsShown = true;
            if (internalInfo != null)
            {
                SetState(LeaguesBar.State.DelayAfterShown);
            }
        }

        /// <summary>
        /// Only arms the reveal; UpdateShowAnim does the work.
        /// </summary>
        public void Show()
        {
            if(IsShown)
            {
                return;
            }
            showAnimPlaying = true;
        }
        #endregion

        /// <summary>
        /// Requires a prior Init with non-null info. Shows every part at once and jumps to the
        /// final score; if the final league's bounds differ from the league being shown, the new
        /// league is reported as at the end of a highlight. Going Idle with zero delta then raises
        /// onAnimationFinished. IsShown is left as it was.
        /// </summary>
        public void Skip()
        {
            foreach (var item in showAnimObjects)
            {
                item.SetActive(true);
            }
            showAnimPlaying = false;

            internalInfo.scoreDelta = 0;
            internalInfo.score = finalScore;
            LeagueInfo info = internalInfo.GetCurrentLeagueInfo();
            if (info.minPoints != currentLeagueInfo.minPoints || info.maxPoints != currentLeagueInfo.maxPoints)
            {
                RatingSystemInfo.UserRatingDetails details = internalInfo.GetUserRatingDetails(); 
                if (onLeagueReceived != null)
                {
                    onLeagueReceived(details.currentRankNum, details.currentLeagueNum);
                }
            }
            InitBar(internalInfo);
            SetLabels((int)internalInfo.score, (int)internalInfo.scoreDelta);
            SetState(State.Idle);
        }

        /// <summary>
        /// Redraws the inner bar for the given data and loads the mask icons for its current and
        /// next league. A positive delta brings the right animation icon to the front, anything
        /// else the left.
        /// </summary>
        void InitBar(RatingSystemInfo info)
        {
            bar.Init(info);
            maskIconLeft.LoadIcon(bar.CurrentUserRatingDetails.currentRankNum, bar.CurrentUserRatingDetails.currentLeagueNum);
            maskIconRight.LoadIcon(bar.CurrentUserRatingDetails.nextRankNum, bar.CurrentUserRatingDetails.nextLeagueNum);
            if(info.scoreDelta > 0)
            {
                animIconRightTransform.SetAsLastSibling();
            }
            else
            {
                animIconLeftTransform.SetAsLastSibling();
            }
        }
    }
}
