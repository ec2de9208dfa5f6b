/*
 * Platform hook that exits the running application.
 */
namespace FSMobileApp.Helpers
{
    public interface ICloseApplication
    {
        void Exit();
    }
}
