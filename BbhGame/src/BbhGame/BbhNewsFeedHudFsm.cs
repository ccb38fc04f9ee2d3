#region Namespaces

using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using BelviMex;
using BelviMex.CoreClasses;

#endregion Namespaces

namespace BbhGame
{
    /// <summary>
    /// The lodge's news feed: lists the news items of the NewsFeed sheet that are enabled and
    /// already published, newest first, as scroll items. Only one instance exists at a time, and
    /// it is held in Bbh.NewsFeedHud. The lodge creates it and closes it through CloseNewsFeed.
    /// </summary>
    public class BbhNewsFeedHudFsm : LgFsm
    {
        private BbhNewsFeedHudFsm()
        {
            SwapState(new InitState());
        }

        /// <summary>
        /// Returns the existing instance when there is one, and builds a new one only when the slot
        /// is null. The lodge calls this each time it decides what to show, so the feed is not
        /// built twice.
        /// </summary>
        public static BbhNewsFeedHudFsm Create()
        {
            if (Bbh.NewsFeedHud == null)
                Bbh.NewsFeedHud = new BbhNewsFeedHudFsm();
            return Bbh.NewsFeedHud;
        }

        /// <summary>
        /// Only raises a flag. The feed closes on its next frame update.
        /// </summary>
        public void CloseNewsFeed()
        {
            bDoDestroyMe = true;
        }

        #region Global Class Variables
        public override void Destroy()
        {
            base.Destroy();
            UnityEngine.Object.Destroy(_MainPrefab);
            AssetManager.NotifyAssetsDeleted();

            // The global slot is cleared so the next Create builds a new instance instead of
            // returning this destroyed one.
            Bbh.NewsFeedHud = null;

            if (_ScrollPool != null)
            {
                _ScrollPool.Destroy();
            }

            BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(LgObject.GetDefaultName<BbhNewsFeedHudFsm>()));
        }

        private bool bDoDestroyMe = false;

        //Common Data
        private GameObject _MainPrefab;
        private GameObject _Scrollview;
        private GameObject _ScrollTemplate;
        private LgGameObjectPool _ScrollPool;

        /// <summary>
        /// The news items shown, in the order they are listed.
        /// </summary>
        private List<NewsData.NewsInfo> _NewsList = new List<NewsData.NewsInfo>();
        #endregion

        /// <summary>
        /// An item is shown when it is enabled (the sheet's flag, less any id on the DisabledNews
        /// tunable) and its date, in seconds since the epoch, is not after now. Newer items come
        /// first; items of the same date keep their sheet order.
        /// </summary>
        internal static List<NewsData.NewsInfo> GetNewsToShow(double now)
        {
            List<NewsData.NewsInfo> allNews = NewsData.GetAllNews();
            List<NewsData.NewsInfo> shown = new List<NewsData.NewsInfo>();

            for (int i = 0; i < allNews.Count; i++)
            {
                if (allNews[i].IsEnabled() && allNews[i].NewsDate <= now)
                {
                    shown.Add(allNews[i]);
                }
            }

            return shown.OrderByDescending(news => news.NewsDate).ToList();
        }

        #region States
        private class BaseState : LgNguiFsmState<BbhNewsFeedHudFsm> { }

        #region State::Init
        private class InitState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();

                parentFsm._NewsList = GetNewsToShow(Bbh.Server.GetMostRecentServerTimestamp());

                // Loads the news feed prefab and places it under the UI root with an identity
                // local transform. Its whole tree is put on the GUI layer so the NGUI camera
                // renders it.
                UnityEngine.Object prefab = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "NewsFeedHud", typeof(GameObject));

                parentFsm._MainPrefab = AssetManager.InstantiatePrefab(prefab);
                parentFsm._MainPrefab.transform.parent = BbhMainFsm._UiScreenRoot.transform;
                parentFsm._MainPrefab.transform.localPosition = Vector3.zero;
                parentFsm._MainPrefab.transform.localRotation = Quaternion.identity;
                parentFsm._MainPrefab.transform.localScale = Vector3.one;
                NGUITools.SetLayer(parentFsm._MainPrefab, LayerMask.NameToLayer("GUI"));

                parentFsm._Scrollview = LgBaseClass.GameObjectFindChild(parentFsm._MainPrefab, "Scrollview");
                parentFsm._ScrollTemplate = LgBaseClass.GameObjectFindChild(parentFsm._MainPrefab, "ScrollTemplate");

                // Scroll items are drawn from a pool built on the template object.
                parentFsm._ScrollPool = new LgGameObjectPool("NewsScrollPool", parentFsm._ScrollTemplate, false, parentFsm._NewsList.Count, 100);

                SetNews();

                SwapState(new IdleState());
            }

            private void SetNews()
            {
                for (int i = 0; i < parentFsm._NewsList.Count; i++)
                {
                    NewsData.NewsInfo news = parentFsm._NewsList[i];
                    GameObject newsItem = parentFsm._ScrollPool.UseElement();

                    // Two-digit index so the grid sorts the items in list order by name, e.g. i =
                    // 3 gives "News_03".
                    newsItem.name = "News_" + i.ToString("00");
                    LgBaseClass.GameObjectFindChild(newsItem, "TitleLabel").GetComponent<UILabel>().text = news.NewsTitle;
                    LgBaseClass.GameObjectFindChild(newsItem, "DescriptionLabel").GetComponent<UILabel>().text = news.NewsMessage;
                }

                // Lays out the grid again and resets the scroll so the newest item is shown at the
                // top.
                parentFsm._Scrollview.GetComponent<UIGrid>().Reposition();
                parentFsm._Scrollview.GetComponent<UIScrollView>().ResetPosition();
            }
        }
        #endregion

        #region State::Idle
        private class IdleState : BaseState
        {
            protected override void FrameUpdate()
            {
                if (parentFsm.bDoDestroyMe)
                {
                    SwapState(new AnimatingOutState());
                }
            }
        }
        #endregion

        #region State::AnimatingOut
        /// <summary>
        /// The lodge closes the feed once its own fade-out has finished, so the feed goes at once.
        /// </summary>
        private class AnimatingOutState : BaseState
        {
            protected override void EnterState()
            {
                parentFsm.Destroy();
            }
        }
        #endregion
        #endregion
    }
}
