/*
 * Modal window that lets the player pick a penetration value for a fire-control comp and hands it
 * back on confirm. The slider starts at the comp's stored value and is bounded by the comp's
 * properties. Confirming calls the comp's auto or manual setter to match its current mode, then
 * closes the window.
 */
using UnityEngine;
using Verse;

namespace Fenvero.TDO_Ordnance
{
    public class Dialog_TDOPenetrationSlider : Window
    {
        private HediffComp_TDOFireControl comp;
        private int curValue;

        public Dialog_TDOPenetrationSlider(HediffComp_TDOFireControl comp)
        {
            this.comp = comp;
            this.curValue = comp.Penetration;
            this.doCloseX = true;
            this.forcePause = true;
            this.absorbInputAroundWindow = true;
            this.windowRect = new Rect(0f, 0f, 300f, 150f);
        }

        public override void DoWindowContents(Rect inRect)
        {
            HediffCompProperties_TDOFireControl p = comp.Props;
            
            Rect titleRect = new Rect(0f, 0f, inRect.width, 24f);
            string title = "TDO.FireControl.SliderTitle".Translate(p.minPenetration, p.maxPenetration);
            Widgets.Label(titleRect, title);

            Rect sliderRect = new Rect(0f, 28f, inRect.width, 30f);
            // The cast drops any fraction, so the kept value is a whole number; both setters clamp
            // it to the props range again.
            curValue = (int)Widgets.HorizontalSlider(sliderRect, curValue, p.minPenetration, p.maxPenetration, true);

            // Used only for the label text: a value of 60 reads as about 40.2.
            float maxDamage = curValue * 0.67f;
            string valueText = "TDO.FireControl.SliderValue".Translate(curValue, maxDamage);
            Rect valueLabelRect = new Rect(0f, 62f, inRect.width, 24f);
            Widgets.Label(valueLabelRect, valueText);

            Rect buttonRect = new Rect(0f, 92f, inRect.width, 30f);
            if (Widgets.ButtonText(buttonRect, "TDO.FireControl.ConfirmButton".Translate()))
            {
                // Each setter ignores the call unless the comp is in its own mode, so this branch
                // has to follow AutoMode. The manual setter also starts the lock period.
                if (comp.AutoMode)
                    comp.SetPenetrationAuto(curValue);
                else
                    comp.SetPenetrationManual(curValue);
                
                Close();
            }
        }
    }
}
