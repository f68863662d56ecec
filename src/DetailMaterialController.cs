/*
 * Applies the current theme to every MaterialSwitcher on this object, once in Start and again on
 * each ThemeUpdatedEvent, skipping the work when PlayerSettings.CurrentTheme equals the last theme
 * applied.
 */
using Meldelin;

namespace IslandDefence
{

  public class DetailMaterialController : CBGGameObject
  {
    protected MaterialSwitcher[] materialSwitchers;
    /// <summary>
    /// -1 marks no theme applied yet, so Start applies the current theme unless it is -1.
    /// </summary>
    protected int currentTheme = -1;

    private void Awake()
    {
      materialSwitchers = GetComponents<MaterialSwitcher>();
      EventSystem.Subscribe<ThemeUpdatedEvent>(OnThemeUpdated, this);
    }

    private void Start()
    {
      UpdateTheme();
    }

    private void OnDestroy()
    {
      EventSystem.Unsubscribe<ThemeUpdatedEvent>(OnThemeUpdated, this);
    }

    private void OnThemeUpdated(ThemeUpdatedEvent e)
    {
      UpdateTheme();
    }

    private void UpdateTheme()
    {
      if (currentTheme != PlayerSettings.CurrentTheme)
      {
        foreach (MaterialSwitcher matSwitcher in materialSwitchers)
        {
          matSwitcher.SetLevel(PlayerSettings.CurrentTheme);
        }

        currentTheme = PlayerSettings.CurrentTheme;
      }
    }
  }

}
