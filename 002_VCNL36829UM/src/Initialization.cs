/*
 * Brings the proximity sensor into a known starting state. It writes the PS_SD enable value first,
 * then writes each setting read from the config dictionary by key, with a fixed default passed
 * alongside every lookup, and writes the configured PS_SD value last, so every other write falls
 * between the two. All writes go through the injected ProxSensor inside one Task.Run, and the
 * returned task finishes only after a further 30 ms delay.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bratalia.Demo.Core.Products.Abstractions;
using Bratalia.Demo.Core.Products.Base;
using Bratalia.Demo.Core.Services.Configuration;
using VCNL36829UM.Proximity;

namespace VCNL36829UM
{
    public class Initialization : SensorInitializationBase
    {
        /// <summary>
        /// Injected sensor that receives every register write made here.
        /// </summary>
        private readonly ProxSensor _prox;

        public Initialization(
        ProxSensor proxSensor, IInitializationConfigProvider configProvider, ILogger<Initialization>? logger = null)
            : base(configProvider, logger)
        {
            // A missing sensor fails at construction rather than partway through a later write
            // sequence.
            _prox = proxSensor ?? throw new ArgumentNullException(nameof(proxSensor));
        }

        public override async Task InitializeWithConfiguration(Dictionary<string, object> config)
        {
            // The setters are called synchronously, so Task.Run keeps the caller's thread free
            // while they run in this fixed order.
            await Task.Run(() =>
            {
                // This unconditional write pairs with the configurable PS_SD write at the end,
                // which closes the sequence.
                _prox.SET_PS_SD(RegisterTable.PS_CONF1.High.PS_SD.PS_SD_EN);

                var ps_it = GetConfigValue(config, "PS_IT", RegisterTable.PS_CONF2.High.PS_IT.PS_IT_3T);
                _prox.SET_PS_IT(ps_it);

                var ps_current = GetConfigValue(config, "PS_CURRENT", RegisterTable.PS_CONF3.Low.PS_CURRENT.PS_CURRENT_8mA);
                _prox.SET_PS_CURRENT(ps_current);

                var ps_current_en = GetConfigValue(config, "PS_CURRENT_EN", RegisterTable.PS_CONF3.Low.PS_CURRENT_EN.PS_CURRENT_EN);
                _prox.SET_PS_CURRENT_EN(ps_current_en);

                var ps_hg = GetConfigValue(config, "PS_HG", RegisterTable.PS_CONF3.High.PS_HG.PS_HG_x2);
                _prox.SET_PS_HG(ps_hg);

                var ps_gain = GetConfigValue(config, "PS_GAIN", RegisterTable.PS_CONF3.High.PS_GAIN.PS_GAIN_x4);
                _prox.SET_PS_GAIN(ps_gain);

                var pd3_en = GetConfigValue(config, "PD3_EN", RegisterTable.PS_CONF3.High.PD3_EN.PD3_EN_EN);
                _prox.SET_PD3_EN(pd3_en);

                var pd2_en = GetConfigValue(config, "PD2_EN", RegisterTable.PS_CONF3.High.PD2_EN.PD2_EN_EN);
                _prox.SET_PD2_EN(pd2_en);

                var pd1_en = GetConfigValue(config, "PD1_EN", RegisterTable.PS_CONF3.High.PD1_EN.PD1_EN_EN);
                _prox.SET_PD1_EN(pd1_en);

                var ps_sc = GetConfigValue(config, "PS_SC", RegisterTable.PS_CONF4.High.PS_SC.PS_SC_EN);
                _prox.SET_PS_SC(ps_sc);

                var ps_sc_level = GetConfigValue(config, "PS_SC_LEVEL", RegisterTable.PS_CONF4.High.PS_SC_LEVEL.PS_SC_LEVEL1);
                _prox.SET_PS_SC_LEVEL(ps_sc_level);

                // Takes no argument, so the dictionary cannot change this setting.
                _prox.SET_PS_AVG();

                // Plain numeric settings use literal defaults: PS_WAIT 0 and PS_CANC 0.
                var ps_wait = GetConfigValue(config, "PS_WAIT", (byte)0);
                _prox.SET_PS_WAIT(ps_wait);

                var ps_canc = GetConfigValue(config, "PS_CANC", (ushort)0);
                _prox.SET_PS_CANC(ps_canc);

                // Low threshold defaults to 200 and high to 3000. Values from the dictionary are
                // passed through without checking that low stays below high.
                var ps_thdl = GetConfigValue(config, "PS_THDL", (ushort)200);
                _prox.SET_PS_THDL(ps_thdl);

                var ps_thdh = GetConfigValue(config, "PS_THDH", (ushort)3000);
                _prox.SET_PS_THDH(ps_thdh);

                var ps_int = GetConfigValue(config, "PS_INT", RegisterTable.PS_CONF1.High.PS_INT.PS_INT_LOGIC_MODE);
                _prox.SET_PS_INT(ps_int);

                var ps_pers = GetConfigValue(config, "PS_PERS", RegisterTable.PS_CONF1.High.PS_PERS.PS_PERS_1);
                _prox.SET_PS_PERS(ps_pers);

                var ps_smart_pers = GetConfigValue(config, "PS_SMART_PERS", RegisterTable.PS_CONF1.High.PS_SMART_PERS.PS_SMART_PERS_DIS);
                _prox.SET_PS_SMART_PERS(ps_smart_pers);

                var ps_sp_int = GetConfigValue(config, "PS_SP_INT", RegisterTable.PS_CONF1.High.PS_SP_INT.PS_SP_INT_EN);
                _prox.SET_PS_SP_INT(ps_sp_int);

                var ps_start_int = GetConfigValue(config, "PS_START_INT", RegisterTable.PS_CONF1.High.PS_START_INT.PS_START_INT_DIS);
                _prox.SET_PS_START_INT(ps_start_int);

                var ps_mode = GetConfigValue(config, "PS_MODE", RegisterTable.PS_CONF1.Low.PS_MODE.PS_MODE_AUTO_MODE);
                _prox.SET_PS_MODE(ps_mode);

                var ps_on = GetConfigValue(config, "PS_ON", RegisterTable.PS_CONF1.Low.PS_ON.PS_ON_EN);
                _prox.SET_PS_ON(ps_on);

                var ps_cal = GetConfigValue(config, "PS_CAL", RegisterTable.PS_CONF1.Low.PS_CAL.PS_CAL_EN);
                _prox.SET_PS_CAL(ps_cal);

                // Defaults to PS_SD_DIS, which clears the enable written first; a config entry can
                // instead leave it at PS_SD_EN.
                var ps_sd = GetConfigValue(config, "PS_SD", RegisterTable.PS_CONF1.High.PS_SD.PS_SD_DIS);
                _prox.SET_PS_SD(ps_sd);    
            });
            // Awaiting callers resume only 30 ms after the last write.
            await Task.Delay(30);
        }
    }
}
