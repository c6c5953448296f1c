using Assets.Game.Components;
namespace Game.Components
{
    /// <summary>
    /// данный класс содержит в себе всю информацию что бы могли собрать полноценную кнопку для отображения.
    /// </summary>
    public class UILevelMapButtonData
    {

        /// <summary>
        /// The button this data describes; nextButton holds the button of the level after it.
        /// </summary>
        public Assets.Game.Components.UILevelMapButton button { get; set; }

        public int maxLevelIdx { get; set; }

        /// <summary>
        /// Кнопка следующего уровня.
        /// </summary>
        public Assets.Game.Components.UILevelMapButton nextButton { get; set; }
    }
}
