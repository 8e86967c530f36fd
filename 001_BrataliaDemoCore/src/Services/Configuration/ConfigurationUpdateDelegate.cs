/*
 * Turns setter calls and values into updates on an IGenericConfigurationService for TSensor.
 * UpdateFromMethodCall strips a SET_ prefix and maps the rest to a property name. TransformValue
 * then applies a registered transformer, or turns a byte into a matching public nested enum of
 * TSensor, and the result goes to the service with any exception swallowed. CreateMethodWrapper
 * returns actions that run the original call first and then record the value, so a setter call and
 * the stored configuration move together.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bratalia.Demo.Core.Services.Configuration
{
    public class ConfigurationUpdateDelegate<TSensor> where TSensor : class
    {
        private readonly IGenericConfigurationService<TSensor> _configurationService;
        /// <summary>
        /// Keyed by property name after mapping; a registered transformer wins over the built-in
        /// conversions in TransformValue.
        /// </summary>
        private readonly Dictionary<string, Func<object, object>> _valueTransformers;

        public ConfigurationUpdateDelegate(IGenericConfigurationService<TSensor> configurationService)
        {
            _configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
            _valueTransformers = new Dictionary<string, Func<object, object>>();
        }


        public void UpdateFromMethodCall(string methodName, object parameterValue)
        {
            // A null value, or a name that yields no property, makes the call a no-op.
            if (string.IsNullOrEmpty(methodName) || parameterValue == null)
                return;

            // 首先尝试从方法名中提取属性信息
            var propertyName = ExtractPropertyNameFromMethod(methodName);

            // 如果无法从方法名提取属性名，则不更新
            if (string.IsNullOrEmpty(propertyName))
                return;

            // Example: SET_PS_THDL with ushort 500 maps to PSThresholdLow and passes 500 on
            // unchanged.
            var transformedValue = TransformValue(propertyName, parameterValue);

            try
            {
                // Service exceptions are swallowed, so callers get no signal that the update
                // failed.
                _configurationService.UpdateConfiguration(propertyName, transformedValue);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Works like UpdateFromMethodCall but takes the property name directly, skipping the SET_
        /// mapping.
        /// </summary>
        public void UpdateConfiguration(string propertyName, object value)
        {
            if (string.IsNullOrEmpty(propertyName) || value == null)
                return;

            var transformedValue = TransformValue(propertyName, value);
            try
            {
                _configurationService.UpdateConfiguration(propertyName, transformedValue);
            }
            catch (Exception)
            {
            }
        }

        public void RegisterValueTransformer(string propertyName, Func<object, object> transformer)
        {
            if (!string.IsNullOrEmpty(propertyName) && transformer != null)
            {
                // Indexer assignment, so a second registration for the same name replaces the
                // first.
                _valueTransformers[propertyName] = transformer;
            }
        }
        /// <summary>
        /// 从方法名中提取属性名
        /// </summary>
        private string? ExtractPropertyNameFromMethod(string methodName)
        {
            if (string.IsNullOrEmpty(methodName))
                return null;

            // Case-sensitive prefix check; names without SET_ return null and the update is
            // dropped.
            if (methodName.StartsWith("SET_"))
            {
                var pureMethodName = methodName.Substring(4);
                // Most entries map to themselves; the rest rename, e.g. PS_WAIT to PSWaitTime and
                // Slave_Address to SlaveAddress.
                var methodToPropertyMap = new Dictionary<string, string>
                {
                    ["PS_CAL"] = "PS_CAL",
                    ["PS_MODE"] = "PS_MODE",
                    ["PS_ON"] = "PS_ON",
                    ["PS_SD"] = "PS_SD",
                    ["PS_INT"] = "PS_INT",
                    ["PS_PERS"] = "PS_PERS",
                    ["PS_SMART_PERS"] = "PS_SMART_PERS",
                    ["PS_SP_INT"] = "PS_SP_INT",
                    ["PS_START_INT"] = "PS_START_INT",
                    ["PS_WAIT"] = "PSWaitTime",
                    ["PS_IT"] = "PS_IT",
                    ["PS_CURRENT_EN"] = "PS_CURRENT_EN",
                    ["PS_CURRENT"] = "PS_CURRENT",
                    ["PS_HG"] = "PS_HG",
                    ["PS_GAIN"] = "PS_GAIN",
                    ["PD1_EN"] = "PD1_EN",
                    ["PD2_EN"] = "PD2_EN",
                    ["PD3_EN"] = "PD3_EN",
                    ["PS_SC_LEVEL"] = "PS_SC_LEVEL",
                    ["PS_SC"] = "PS_SC",
                    ["PS_THDL"] = "PSThresholdLow",
                    ["PS_THDH"] = "PSThresholdHigh",
                    ["PS_CANC"] = "PSCancellation",
                    ["Slave_Address"] = "SlaveAddress",

                };
                // Unlisted names pass through, so SET_FOO yields FOO and still reaches the
                // service.
                return methodToPropertyMap.TryGetValue(pureMethodName, out var propertyName)
                    ? propertyName
                    : pureMethodName;
            }


            return null;
        }

        /// <summary>
        /// 转换值类型,这里根据属性名和值类型进行转换
        /// </summary>
        private object? TransformValue(string propertyName, object value)
        {
            // 空值直接返回
            if (value == null) return null;
                                   
            // Order matters: a transformer for the name bypasses the byte-to-enum step below.
            if (_valueTransformers.TryGetValue(propertyName, out var transformer))
            {
                return transformer(value);
            }
            
            if (value is byte byteValue)
            {
                return ConvertByteToEnum(propertyName, byteValue);
            }
            
            if(value is ushort ushortValue)
            {
                // PSThresholdHigh, PSThresholdLow, PSCancellation 是 ushort 类型
                if (propertyName == "PSThresholdLow" || propertyName == "PSThresholdHigh" || propertyName == "PSCancellation")
                {
                    return ushortValue;
                }
            }
            // 默认直接返回原值
            return value;
        }

        /// <summary>
        /// 将字节值转换为enum类型,这里根据属性名和值类型进行转换
        /// </summary>
        private object ConvertByteToEnum(string propertyName, byte value)
        {
            var sensorType = typeof(TSensor);
            // Only public nested types are searched, and the enum's name must equal the property
            // name exactly, e.g. property PS_GAIN needs a nested enum named PS_GAIN.
            var nestedTypes = sensorType.GetNestedTypes(System.Reflection.BindingFlags.Public);


            foreach (var type in nestedTypes.Where(t => t.IsEnum))
            {
                if (type.Name == propertyName)
                {
                    // 检查枚举中是否存在该值
                    if (Enum.IsDefined(type, Enum.ToObject(type, value)))
                    {
                        return Enum.ToObject(type, value);
                    }
                    break;
                }
            }
            // 没有对应的枚举，返回字节值
            return value;
        }

        /// <summary>
        /// 创建带配置更新的方法包装器
        /// </summary>
        public Action<T> CreateMethodWrapper<T>(Action<T> originalMethod, string methodName)
        {
            return parameter =>
            {
                // A null original is skipped and the update still happens; if the original throws,
                // no update is made.
                originalMethod?.Invoke(parameter);
                UpdateFromMethodCall(methodName, parameter!);
            };
        }

        public Action CreateMethodWrapper(Action originalMethod, string propertyName, object value)
        {
            return () =>
            {
                // The value is captured when the wrapper is built, so each call records that same
                // value.
                originalMethod?.Invoke();
                UpdateConfiguration(propertyName, value);
            };
        }
    }
}
