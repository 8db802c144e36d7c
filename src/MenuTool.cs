/// <summary>
/// A player tool whose two factory overrides instantiate the menu's own laser pointer and
/// controller visual prefabs, keep the created instances in fields and return them to the
/// PlayerTool base.
/// </summary>
public class MenuTool : PlayerTool
{
    [UnityEngine.SerializeField]
    private GvrControllerVisual _menuToolControllerPrefab = null;
    private GvrControllerVisual _menuToolControllerInstance;
    [UnityEngine.SerializeField]
    private DollyGvrLaserPointer _menuLaserPointerPrefab = null;
    private DollyGvrLaserPointer _menuLaserPointerInstance;

    protected override DollyGvrLaserPointer CreateLaserInstance()
    {
        _menuLaserPointerInstance = UnityEngine.Object.Instantiate(_menuLaserPointerPrefab);
        return _menuLaserPointerInstance;
    }

    protected override GvrControllerVisual CreateControllerInstance()
    {
        _menuToolControllerInstance = UnityEngine.Object.Instantiate(_menuToolControllerPrefab);
        return _menuToolControllerInstance;
    }
}
