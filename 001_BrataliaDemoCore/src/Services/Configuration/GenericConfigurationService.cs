/*
 * Keeps a sensor's configuration as named values. It raises ConfigurationChanged and calls an
 * optional per-property handler whenever UpdateConfiguration stores a value that differs from the
 * current one. Writes, resets and the copying reads take _lockObject, so the compare, store and
 * notify steps of one update don't interleave with another; lookups such as GetConfiguration read
 * the concurrent dictionary without it. GetConfiguration<T> converts stored values between enums,
 * strings and numbers on the way out. Keys are split into business and hardware views by their
 * text alone, with a dot marking hardware keys.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;

namespace Bratalia.Demo.Core.Services.Configuration
{
    public class GenericConfigurationService<TSensor> : IGenericConfigurationService<TSensor> where TSensor : class
    {
        private readonly ConcurrentDictionary<string, object> _configuration;
        private readonly ConcurrentDictionary<string, Action<object>> _propertyHandlers;
        /// <summary>
        /// Read by ResetToDefaults as the values to restore.
        /// </summary>
        private readonly Dictionary<string, object> _defaultValues;
        private readonly object _lockObject = new object();

        public IReadOnlyDictionary<string, object> CurrentConfiguration
        {
            // The copy is made under the lock, so later updates don't show in it.
            get { lock (_lockObject) return new Dictionary<string, object>(_configuration); }
        }

        /// <summary>
        /// Raised on the updating thread while _lockObject is held, so subscribers see updates one
        /// at a time.
        /// </summary>
        public event EventHandler<ConfigurationChangedEventArgs>? ConfigurationChanged;

        public GenericConfigurationService()
        {
            _configuration = new ConcurrentDictionary<string, object>();
            _propertyHandlers = new ConcurrentDictionary<string, Action<object>>();
            _defaultValues = new Dictionary<string, object>();
        }

        // 更新配置
        public void UpdateConfiguration(string propertyName, object value)
        {
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentException("Property name cannot be null or empty", nameof(propertyName));
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            lock (_lockObject)
            {
                // A missing key gives null; since value can't be null here, a first write always
                // counts as a change.
                var previousValue = _configuration.TryGetValue(propertyName, out var existing) ? existing : null;
                // Equals compares boxed values by type and content: writing int 5 over int 5 does
                // nothing, but byte 5 over int 5 counts as a change.
                if (!Equals(previousValue, value))
                {
                    _configuration[propertyName] = value;
                    // The event fires before the handler runs and reports the new value's runtime
                    // type.
                    OnConfigurationChanged(propertyName, previousValue, value, value.GetType());

                    // 执行该属性的处理器
                    if (_propertyHandlers.TryGetValue(propertyName, out var handler))
                    {
                        // Handler failures are swallowed; by this point the new value is already
                        // stored and the event already raised.
                        try { handler?.Invoke(value); }
                        catch (Exception) { }
                    }
                }
            }
        }

        public T GetConfiguration<T>(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentException("Property name cannot be null or empty", nameof(propertyName));

            if (_configuration.TryGetValue(propertyName, out var value))
            {
                // An exact type match returns with no conversion.
                if (value is T directValue) return directValue;

                var targetType = typeof(T);

                if (targetType.IsEnum)
                {
                    // A string is parsed ignoring case, so "high" matches a member High; an
                    // unparsable string falls through to Convert.ToInt64, whose failure is not
                    // wrapped in InvalidCastException.
                    if (value is string s && Enum.TryParse(targetType, s, true, out var enumByString))
                        return (T)enumByString!;

                    var num = Convert.ToInt64(value);
                    // Enum.ToObject does not check that the value is defined, so a stored byte 2
                    // becomes an enum value of 2 whether or not any member has it.
                    return (T)Enum.ToObject(targetType, num);
                }

                if (value is Enum ev)
                {
                    var num = Convert.ToInt64(ev);
                    // An enum read as a non-enum type goes through its Int64 value, e.g. a member
                    // worth 3 read as int gives 3.
                    return (T)Convert.ChangeType(num, targetType);
                }

                try
                {
                    return (T)Convert.ChangeType(value, targetType);
                }
                catch (Exception ex)
                {
                    // Wraps ChangeType failures, such as a non-numeric string read as int, in an
                    // exception naming the key and both types.
                    throw new InvalidCastException(
                        $"Cannot convert configuration value for '{propertyName}' from {value.GetType().Name} to {targetType.Name}", ex);
                }
            }

            // A missing key throws rather than returning a default; HasConfiguration checks first.
            throw new KeyNotFoundException($"Configuration property '{propertyName}' not found");
        }


        // 检查是否存在配置项
        public bool HasConfiguration(string propertyName)
        {
            return !string.IsNullOrEmpty(propertyName) && _configuration.ContainsKey(propertyName);
        }

        // 重置为默认值
        public void ResetToDefaults()
        {
            lock (_lockObject)
            {
                // The snapshot is taken before clearing so the events below can report old values.
                var previousValues = new Dictionary<string, object>(_configuration);
                _configuration.Clear();

                foreach (var defaultValue in _defaultValues)
                    _configuration[defaultValue.Key] = defaultValue.Value;

                // 检测并触发变化事件
                foreach (var previous in previousValues)
                {
                    // Only keys present before the reset are checked, so a default key that was
                    // absent is stored without an event; a key with no default reports null and
                    // typeof(object).
                    var newValue = _defaultValues.TryGetValue(previous.Key, out var value) ? value : null;
                    var propertyType = newValue?.GetType() ?? typeof(object);

                    if (!Equals(previous.Value, newValue))
                        OnConfigurationChanged(previous.Key, previous.Value, newValue, propertyType);
                }
            }
        }

        // 获取配置快照
        public Dictionary<string, object> GetConfigurationCopy()
        {
            lock (_lockObject) return new Dictionary<string, object>(_configuration);
        }

        // 注册属性变化处理器
        public void RegisterPropertyHandler(string propertyName, Action<object> handler)
        {
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentException("Property name cannot be null or empty", nameof(propertyName));
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));

            // One handler per property; registering again replaces the earlier one.
            _propertyHandlers[propertyName] = handler;
        }

        // 取消注册属性变化处理器
        public void UnregisterPropertyHandler(string propertyName)
        {
            if (!string.IsNullOrEmpty(propertyName))
            {
                _propertyHandlers.TryRemove(propertyName, out _);
            }
        }

        // 触发配置变化事件
        private void OnConfigurationChanged(string propertyName, object? oldValue, object? newValue, Type propertyType)
        {
            ConfigurationChanged?.Invoke(this, new ConfigurationChangedEventArgs(propertyName, oldValue, newValue, propertyType));
        }

        // 获取所有可用属性名
        public IEnumerable<string> GetAvailableProperties()
        {
            // ToList returns a snapshot, so callers can enumerate while updates go on.
            return _configuration.Keys.ToList();
        }

        // 获取属性类型
        public Type? GetPropertyType(string propertyName)
        {
            if (_configuration.TryGetValue(propertyName, out var value))
            {
                // This is the type of the stored value, not a declared type, so it can change with
                // the next update.
                return value.GetType();
            }
            return null;
        }

        public Dictionary<string, object> GetBusinessConfiguration()
        {
            lock (_lockObject)
            {
                var businessConfig = new Dictionary<string, object>();
                foreach (var kvp in _configuration)
                {
                    // 只包含业务配置项（不包含硬件相关的配置项）
                    if (IsBusinessConfigKey(kvp.Key))
                    {
                        businessConfig[kvp.Key] = kvp.Value;
                    }
                }
                return businessConfig;
            }
        }

        /// <summary>
        /// 仅获取硬件配置（底层硬件配置）
        /// </summary>
        public Dictionary<string, object> GetHardwareConfiguration()
        {
            lock (_lockObject)
            {
                var hardwareConfig = new Dictionary<string, object>();
                foreach (var kvp in _configuration)
                {
                    if (IsHardwareConfigKey(kvp.Key))
                    {
                        hardwareConfig[kvp.Key] = kvp.Value;
                    }
                }
                return hardwareConfig;
            }
        }

        /// <summary>
        /// 仅获取业务配置并将枚举转换为可读字符串（更易读）
        /// </summary>
        public Dictionary<string, string> GetBusinessConfigurationAsString()
        {
            lock (_lockObject)
            {
                var businessConfig = new Dictionary<string, string>();
                foreach (var kvp in _configuration)
                {
                    if (IsBusinessConfigKey(kvp.Key))
                    {
                        var raw = kvp.Value;
                        string text;

                        // 如果直接就是枚举
                        if (raw is Enum e)
                        {
                            // Enums print their member name, or the number when the value is
                            // undefined; a null becomes the text null.
                            text = e.ToString();
                        }
                        else if (raw != null && raw.GetType().IsEnum)
                        {
                            text = raw.ToString()!;
                        }
                        else
                        {
                            text = raw?.ToString() ?? "null";
                        }

                        businessConfig[kvp.Key] = text;
                    }
                }
                return businessConfig;
            }
        }

        private static bool IsBusinessConfigKey(string key)
        {
            if (string.IsNullOrEmpty(key)) return false;

            // Example: PS_GAIN is a business key, while rawCount fails the raw check here and,
            // having no dot, is not a hardware key either, so it shows in neither view.
            return !key.Contains(".") &&
                   !key.Contains("raw") &&
                   !key.Contains("products") &&
                   !key.Contains("0x");
        }

        private static bool IsHardwareConfigKey(string key)
        {
            if (string.IsNullOrEmpty(key)) return false;

            // Every dotted key lands here, since a dot already makes IsBusinessConfigKey false.
            return key.Contains(".raw") ||
                   key.Contains(".products") ||
                   key.Contains(".0x") ||
                   (key.Contains(".") && !IsBusinessConfigKey(key));
        }
    }

    // 配置变化事件参数
    public class ConfigurationChangedEventArgs : EventArgs
    {
        public string PropertyName { get; }
        public object? OldValue { get; }
        public object? NewValue { get; }
        public Type PropertyType { get; }

        /// <summary>
        /// OldValue is null for a first write; NewValue is null when ResetToDefaults drops a key
        /// that has no default.
        /// </summary>
        public ConfigurationChangedEventArgs(string propertyName, object? oldValue, object? newValue, Type propertyType)
        {
            PropertyName = propertyName;
            OldValue = oldValue;
            NewValue = newValue;
            PropertyType = propertyType;
        }
    }
}
