// Stand-in for I2 Localization's I2.Loc.LocalizationParamsManager: named values that fill the
// {[Name]} placeholders of the Localize on the same object.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public class LocalizationParamsManager : MonoBehaviour
    {
        [NonSerialized] private Dictionary<string, string> parameters;

        internal Dictionary<string, string> Parameters
        {
            get { return parameters ?? (parameters = new Dictionary<string, string>()); }
        }

        public void SetParameterValue(string ParamName, string ParamValue, bool localize = true)
        {
            Parameters[ParamName] = ParamValue;
            if (!localize)
            {
                return;
            }
            var target = GetComponent<Localize>();
            if (target != null)
            {
                target.OnLocalize(true);
            }
        }
    }
}
