/*
 * Records when each kind of sync last ran, one Setting row per SyncType value stored as an int.
 * SyncInformationByType writes dates, either for one type or, with All, for every row, and
 * GetLastSyncDate reads them back, falling back to a fixed early date. SaveSyncInformation only
 * stamps the first row found.
 */
using EvleLio.Entity.Common;
using EvleLio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvleLio.DatabaseService.Common
{
    public class SettingService : Repository<Setting>
    {
        public async Task SaveSyncInformation()
        {
            // Takes the first row whatever its SyncType; a new row sets only ID and LastSyncDate.
            var setting = (await Get()).FirstOrDefault();

            if (setting != null)
            {
                setting.LastSyncDate = DateTime.UtcNow;
                await Update(setting);
            }
            else
            {
                setting = new Setting();
                setting.ID = Guid.NewGuid();
                setting.LastSyncDate = DateTime.UtcNow;
                await Insert(setting);
            }
        }

        public async Task SyncInformationByType(SyncType syncType, DateTime? lastSyncDate)
        {
            List<Setting> settings = await Get();

            // Shared upsert: a found row gets the new date, and null creates a row for sType. A
            // null lastSyncDate means now in UTC.
            Func<Setting, int, Task<int>> UpdateSyncFunc = async (setting, sType) =>
            {
                if (setting != null)
                {
                    setting.LastSyncDate = lastSyncDate ?? DateTime.UtcNow;
                    return await Update(setting);
                }
                else
                {
                    var tSetting = new Setting();
                    tSetting.ID = Guid.NewGuid();
                    tSetting.SyncType = sType;
                    tSetting.LastSyncDate = lastSyncDate ?? DateTime.UtcNow;
                    setting = tSetting;
                    return await Insert(setting);
                }
            };

            if (syncType == SyncType.All)
            {
                // Example: rows exist for Pricebook and WebAPI only; both get the new date, then
                // an All row is added, and no rows are created for the other types.
                if (settings.Count > 0)
                {
                    foreach (var settingData in settings)
                        await UpdateSyncFunc(settingData, settingData.SyncType);

                    if (!settings.Any(x => x.SyncType == (int)SyncType.All))
                        await UpdateSyncFunc(null, (int)SyncType.All);
                }
                else
                {
                    // On an empty table, one row is created per SyncType value, All included.
                    foreach (SyncType stype in Enum.GetValues(typeof(SyncType)))
                        await UpdateSyncFunc(null, (int)stype);
                }
            }
            else
            {
                var setting = settings.FirstOrDefault(x => x.SyncType == (int)syncType);
                await UpdateSyncFunc(setting, (int)syncType);
            }
        }

        public async Task<DateTime> GetLastSyncDate(SyncType syncType)
        {
            var setting = (await Get()).FirstOrDefault(x => x.SyncType == (int)syncType);
            // DateTime.MinValue is 1 January 0001, so an unsynced type reports 1 January 1900.
            return setting != null ? setting.LastSyncDate : DateTime.MinValue.AddYears(1899);
        }
    }
}
