/*
 * Turns stored parameter text into typed values and fills the lookup lists kept on the partial
 * class. Boolean parameters may be stored as "0", "1", "false" or "true" in any case; the two
 * converters agree on those four but differ on anything else. Language codes map between culture
 * strings and AppLanguage, and both directions fall back to pt-PT. LoadListDepartments reads
 * AllAuxTab.Departments and UserAutentication, so both must be set before it runs. Log lines carry
 * the account id only when cloud mode is on.
 */
using DataLayer;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using time.track.logic.Resources.Localization;
using time.track.utils;

namespace time.track.logic
{
    public partial class Parameters
    {
        public enum OutsTypes
        {
            //DIA
            HOLIDAY,
            //DIAS
            VACATION,
            //HORAS
            ABSENCE,
        }

        /// <summary>
        /// Member names use underscores where the culture strings use hyphens; GetEnumLanguage and
        /// GetStringLanguage convert between the two forms.
        /// </summary>
        public enum AppLanguage
        {
            pt_PT,
            en_GB,
            fr_FR,
            es_ES,
        }

        /// <summary>
        /// Reads the "value" column of a parameter row and lowercases it, so "TRUE" and "True" also
        /// match. Any other text, or an exception while reading the row, gives true after a
        /// warning.
        /// </summary>
        public bool ConvertToBolean(DataRow dataRow)
        {
            try
            {
                // para comparar parametros da base de dados, que podem estar em diferentes formatos
                switch (dataRow["value"].ToString().ToLower())
                {
                    case "0":
                        return false;
                    case "false":
                        return false;
                    case "1":
                        return true;
                    case "true":
                        return true;
                    default:
                        Shared.Log.Warn((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID : "") + " Unable to recognize bool value : " + dataRow["value"].ToString().ToLower() + " ! assume true value!!" + " Param name: " + dataRow["name"].ToString().ToLower());
                        return true;
                }

            }
            catch (Exception e)
            {
                Shared.Log.Warn((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID : "") + " Error on recognize bool value : " + dataRow["value"].ToString() + " ! assume true value!!", e);
                return true;
            }

        }

        /// <summary>
        /// Recognizes the same four strings as ConvertToBolean, but unrecognized text returns false
        /// instead of true: "yes" gives false here and true there. A null value throws on ToString
        /// inside the try and also ends as false.
        /// </summary>
        public bool ConvertStringToBoolean(string value)
        {
            try
            {
                // para comparar parametros da base de dados, que podem estar em diferentes formatos
                switch (value.ToString().ToLower())
                {
                    case "0":
                        return false;
                    case "false":
                        return false;
                    case "1":
                        return true;
                    case "true":
                        return true;
                    default:
                        Shared.Log.Warn((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID : "") + " Unable to recognize bool value : " + value.ToString().ToLower() + " ! assume true value!!");
                        return false;
                }

            }
            catch (Exception e)
            {
                Shared.Log.Warn((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID : "") + " Error on recognize bool value : " + value + " ! assume true value!!", e);
                return false;
            }


        }

        /// <summary>
        /// The match is exact and case-sensitive, so "en-gb" or "en_GB" is not recognized and falls
        /// back to pt_PT with a warning.
        /// </summary>
        private AppLanguage GetEnumLanguage(string lang)
        {

            switch (lang)
            {
                case "pt-PT":
                    return AppLanguage.pt_PT;
                case "en-GB":
                    return AppLanguage.en_GB;
                case "fr-FR":
                    return AppLanguage.fr_FR;
                case "es-ES":
                    return AppLanguage.es_ES;
                default:
                    Shared.Log.Warn((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID : "") + " Unable to regognize app language from parameters! pt-PT assumed");
                    return AppLanguage.pt_PT;

            }
        }

        /// <summary>
        /// The default branch is reached only for values outside the four named members, such as an
        /// integer cast to AppLanguage.
        /// </summary>
        public string GetStringLanguage(AppLanguage enumLang)
        {
            switch (enumLang)
            {
                case AppLanguage.pt_PT:
                    return "pt-PT";
                case AppLanguage.en_GB:
                    return "en-GB";
                case AppLanguage.fr_FR:
                    return "fr-FR";
                case AppLanguage.es_ES:
                    return "es-ES";
                default:
                    return "pt-PT";
            }
        }

        public void LoadAuxiliarParameters()
        {
            // Replaced with a new empty dictionary on every call; nothing in this method adds
            // entries to it.
            AnvizSerialRelations = new Dictionary<string, string>();

            // Twelve localized names in calendar order, so index 0 is January and a month number
            // is its index plus one.
            Months = new ArrayList()
            {
                Resx.January,
                Resx.February,
                Resx.March,
                Resx.April,
                Resx.May,
                Resx.June,
                Resx.July,
                Resx.August,
                Resx.September,
                Resx.October,
                Resx.November,
                Resx.December
            };

            // Builds 21 consecutive years centred on the current one: if the current year is Y,
            // the list runs from Y-10 to Y+10.
            int year = DateTime.Now.Year - 10;
            Years = new ArrayList();
            for (int item = 0; item < 21; item++)
            {
                this.Years.Add(year);
                ++year;

            }

            // Localized labels; the order written here is the index order of the list.
            SchedulesOperations = new ArrayList()
            {
                Resx.EveryDay,
                Resx.EveryWorkingDay,
                Resx.EveryWeekend,
                Resx.AllOddWeeks,
                Resx.AllEvenWeeks,
                Resx.EveryMonday,
                Resx.EveryTuesday,
                Resx.EveryWednesday,
                Resx.EveryThursday,
                Resx.EveryFriday,
                Resx.EverySaturday,
                Resx.EverySunday
            };
        }

        public void LoadListDepartments()
        {
            try
            {
                // Cleared first so repeated calls never append to an earlier list; when the user
                // has the role key checked below it stays empty.
                this.AllAuxTab.ListDepartments = "";
                //se nao e admin

                if (!this.UserAutentication.UserRoles.ContainsKey("d6368de2-7c4b-4ca1-a3a1-9f4d8b74ca2d"))
                {
                    // Runs only when the user's roles lack that key, and builds text such as
                    // 'id1', 'id2', with each id in single quotes.
                    foreach (DataRow item in this.AllAuxTab.Departments.Rows)
                    {
                        // The separator goes in only before the second and later ids, so the text
                        // never starts with a comma.
                        if (this.AllAuxTab.ListDepartments != "")
                        {
                            this.AllAuxTab.ListDepartments += ", ";
                        }

                        this.AllAuxTab.ListDepartments += string.Format("'{0}'", item["idDepartment"]);
                    }

                    if (AllAuxTab.ListDepartments == "")
                    {
                        this.AllAuxTab.ListDepartments = string.Format("'{0}'", "88ef540a-3a00-4187-9cd8-89bd5877e692");//caso tenha selecionado nenhum departamento, coloca um departamento que nao existe para nao listar nada
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors, such as a null Departments table, are logged and swallowed, leaving
                // ListDepartments as far as it was built.
                Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID : "") + " ", ex);
            }
        }

    }
}
