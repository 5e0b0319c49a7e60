/*
 * Presenter that only pairs a new Model with its View; all behaviour comes from AbstractPresenter.
 */
namespace AmpMonitor.Features.TestTone
{
    using AmpMonitor.Infrastructure;

    public class Presenter : AbstractPresenter<Model, View>
    {
        #region Constructors

        public Presenter()
        {
            Model = new Model();
        }
        #endregion
    }
}
