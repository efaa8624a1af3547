using Microsoft.Win32;
using System;

namespace LORREVEX.Framework.Tools
{
    /// <summary>
    /// Реализует методы работы с окнами Windows
    /// </summary>
    public static class WindowsHelper
    {
        /// <summary>
        /// Имя ключа в реестре, содержащего настройки панели управления
        /// </summary>
        private const string ControlPanelDesktopKeyName = @"Control Panel\Desktop";

        /// <summary>
        /// Имя параметра в реестре, содержащего число миганий кнопки окна приложения в панели задач Windows
        /// </summary>
        private const string ForegroundFlashCountValueName = "ForegroundFlashCount";

        /// <summary>
        /// Имя параметра в реестре, содержащего таймаут миганий кнопки окна приложения в панели задач Windows
        /// </summary>
        private const string ForegroundLockTimeoutValueName = "ForegroundLockTimeout";


        /// <summary>
        /// Отключает (без проверки) мигание в панели задач кнопки окна приложения, имеющего фокус 
        /// при невозможности этого приложения выдать свое окно на передний план
        /// </summary>
        public static void DisableTaskBarFlashing()
        {
            // Every failure, including the null-key case thrown just below, is rewrapped here, so
            // callers always see this prefix with the original exception kept as InnerException.
            try
            {
                //Открываем раздел в реестре для записи
                RegistryKey controlPanelDesktopRegKey = Registry.CurrentUser.OpenSubKey(ControlPanelDesktopKeyName, true);

                //Если не удалось открыть раздел (так как, например, удален)
                if (controlPanelDesktopRegKey == null)
                {
                    //Выбрасываем исключение
                    throw new Exception("Can't open key for writing: " + ControlPanelDesktopKeyName);
                }
                //Иначе - если удалось открыть раздел для записи
                else
                {
                    // The count is written before the timeout. If the second write fails, the
                    // first value stays changed, and finally still closes the key.
                    try
                    {
                        //Задаем количество миганий в панели задач 1 (одно мигание кнопки окна приложения,
                        //предшествующее удержанию приложением фокуса)
                        SetIntValue(controlPanelDesktopRegKey, ForegroundFlashCountValueName, 1);

                        //Задаем таймаут миганий в панели задач 0 миллисекунд (отсутствует интервал между 
                        //миганиями в фоне, предшествующий удержанию фокуса приложением)
                        SetIntValue(controlPanelDesktopRegKey, ForegroundLockTimeoutValueName, 0);
                    }
                    finally
                    {
                        //Закрываем раздел в реестре
                        controlPanelDesktopRegKey.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                //Выбрасываем исключение
                throw new Exception("Can't disable taskbar flashing. " + exc.Message, exc);
            }
        }



        /// <summary>
        /// Если мигание в панели задач кнопки окна приложения, имеющего фокус при невозможности 
        /// этого приложения выдать свое окно на передний план, включено - отключает его
        /// </summary>
        public static void DisableTaskBarFlashingIfNeeded()
        {
            // The read-only handle is closed before DisableTaskBarFlashing opens its own writable
            // handle, so the two never overlap.
            try
            {
                //Открываем раздел в реестре только для чтения
                RegistryKey controlPanelDesktopRegKey = Registry.CurrentUser.OpenSubKey(ControlPanelDesktopKeyName, false);

                //Если не удалось открыть раздел
                if (controlPanelDesktopRegKey == null)
                {
                    //Выбрасываем исключение
                    throw new Exception("Can't open current user registry key for reading: " + ControlPanelDesktopKeyName);
                }

                //Иначе - если удалось открыть раздел
                int flashCount, flashLockTimeout;
                // A missing or non-numeric value makes GetIntValue throw, so nothing is written in
                // that case and the caller gets an exception.
                try
                {
                    //Получаем количество миганий в панели задач
                    flashCount = GetIntValue(controlPanelDesktopRegKey, ForegroundFlashCountValueName);

                    //Получаем таймаут миганий в панели задач
                    flashLockTimeout = GetIntValue(controlPanelDesktopRegKey, ForegroundLockTimeoutValueName);
                }
                finally
                {
                    //Закрываем ключ
                    controlPanelDesktopRegKey.Close();
                }

                //Если количество миганий не равно одному или таймаут миганий не равен 0 миллисекунд
                if (flashCount != 1 || flashLockTimeout != 0)
                {
                    //Отключаем мигание в панели задач кнопки окна приложения, имеющего фокус при невозможности 
                    //этого приложения выдать свое окно на передний план
                    DisableTaskBarFlashing();
                }
            }
            catch (Exception exc)
            {
                //Выбрасываем исключение
                throw new Exception("Can't disable taskbar flashing if needed. " + exc.Message, exc);
            }
        }



        /// <summary>
        /// Если мигание в панели задач кнопки окна приложения, имеющего фокус при невозможности 
        /// этого приложения выдать свое окно на передний план, включено - отключает его
        /// </summary>
        /// <returns>Индикатор системной ошибки при выполнении метода: true - ошибка не возникла (по-м. 
        /// отключение мигания не требуется или успешно выполнено), false - ошибка возникла</returns>
        public static bool TryDisableTaskBarFlashingIfNeeded()
        {
            // Every exception from the whole chain is swallowed here. Only true or false reaches
            // the caller, and the cause is lost.
            try
            {
                //Вызываем метод
                //Задаем индикатор успешного выполнения метода
                DisableTaskBarFlashingIfNeeded();
                // This is reached both when the stored values were already 1 and 0 (no write) and
                // when the rewrite succeeded. For example, count 3 and timeout 200000 are
                // rewritten; count 1 and timeout 0 are left as they are.
                return true;
            }
            //Если возникла ошибка
            catch
            {
                //Задаем индикатор выполнения метода с ошибкой
                return false;
            }
        }




        //Получает значение параметра со знаком 4 байта (int) из указанного раздела реестра
        private static int GetIntValue(RegistryKey registryKey, string name)
        {
            // A REG_DWORD comes back as int, and a REG_SZ such as "200000" is parsed by
            // Convert.ToInt32. Text that is not a number throws and is wrapped here, as is the
            // missing-value exception below, so its message appears twice.
            try
            {
                //Получаем значение из реестра
                object value = registryKey.GetValue(name);

                //Если нет такого значения
                if (value == null)
                {
                    //Выбрасываем исключение
                    throw new Exception("Value not exists: " + name + " in " + registryKey.Name);
                }

                //Иначе - если значение существует - возвращаем его
                return Convert.ToInt32(value);
            }
            catch (Exception exc)
            {
                //Выбрасываем исключение
                throw new Exception("Can't read registry value: " + name + " in " + registryKey.Name + ". "
                    + exc.Message, exc);
            }
        }



        //Задает значение параметра со знаком 4 байта (int) в указанном разделе реестра
        //Если параметра не существует - создает его
        private static void SetIntValue(RegistryKey registryKey, string name, int value)
        {
            // An int argument is stored as REG_DWORD, so a value previously kept as a string is
            // replaced with a DWORD.
            try
            {
                //Задаем параметру значение
                registryKey.SetValue(name, value);
            }
            catch (Exception exc)
            {
                //Выбрасываем исключение
                throw new Exception("Can't write registry value for: " + name + " in " + registryKey.Name + ". "
                    + exc.Message, exc);
            }
        }
    }
}
