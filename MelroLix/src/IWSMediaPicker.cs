/*
 * Platform hook that opens the device's media picker.
 */
namespace MelroLix
{
  public interface IWSMediaPicker
  {
    void StartMediaPicker();
  }
}
