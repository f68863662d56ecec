/*
 * Event carrying one GuideArticle reference, set by its constructor, to its subscribers.
 */
namespace IslandDefence
{
    public class SetCurrentArticleEvent : Meldelin.Event
    {
        public GuideArticle Article;

        public SetCurrentArticleEvent(GuideArticle article)
        {
            Article = article;
        }
    }
}
