/*
 * Supplies a shared multiplier to a set of GP_ScaleFactor components and lets a slider change it,
 * shown as a percentage.
 */
using Allavex.Framework.Core.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_MultiplyScaleFactor : MonoBehaviour
    {
        [SerializeField] private float _scaleFactorValue;
        [SerializeField] private GP_ScaleFactor[] _scaleFactors;
        
        [SerializeField] private Slider _scaleFactorSlider;
        [SerializeField] private TMP_Text _scaleFactorText;
        
        private void Awake()
        {
            foreach (var scaleFactor in _scaleFactors)
            {
                // The lambda reads the field each time it runs, so later slider changes reach
                // every scale factor.
                scaleFactor.OnMultiplyScaleFactorHandler += () => _scaleFactorValue;
            }
            _scaleFactorSlider.SetValueWithoutNotify(_scaleFactorValue * 100);
            _scaleFactorText.text = "화면 크기: " + _scaleFactorValue;
        }

        private void Start()
        {
            _scaleFactorSlider.onValueChanged.AddListener((value =>
            {
                // The slider works in percent: a value of 125 gives a factor of 1.25.
                _scaleFactorValue = value * 0.01f;
                _scaleFactorText.text = "화면 크기: " + _scaleFactorValue;
            }));
        }
    }
}
