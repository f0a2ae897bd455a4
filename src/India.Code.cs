/*
 * Seeds a SQL Server database with Indian reference data: states, invoice, vehicle and e-way
 * types, quantity units, note reasons, tax accounts, tax types, their links to supply types, and a
 * ladder of combined tax rates split into components. Each builder method returns one T-SQL batch
 * as plain text. CreateTableRowsAsync runs these batches one at a time through a single
 * SqlCommand, overwriting CommandText each time. Later batches find rows made by earlier ones by
 * name rather than by ID, so the call order in CreateTableRowsAsync is what links accounts to tax
 * types and tax types to rates. IsTerritory picks UTGST rows in place of SGST rows in the four tax
 * batches, and CountryId reaches only the account batch.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Dorleno
{
    /// <summary>
    /// Holds no state. Every method builds or runs SQL text from literals plus its arguments, so a
    /// builder called twice with the same input returns the same string.
    /// </summary>
    public static class India
    {
        public static async Task<bool> CreateTableRowsAsync(SqlCommand Command, bool IsTerritory, string CountryId)
        {
            // None of the first six batches reads another's rows, so their order among themselves
            // does not affect the SQL they run.
            Command.CommandText = StateRows();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = InvoiceTypeRows();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = VehicleRows();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = EWAYTypeRows();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = UQCRows();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NoteReasonRows();
            await Command.ExecuteNonQueryAsync();

            // CountryId is passed on as text; AccountRows turns anything that does not parse as an
            // integer into SQL NULL.
            Command.CommandText = AccountRows(IsTerritory, CountryId);
            await Command.ExecuteNonQueryAsync();

            // All four tax batches get the same IsTerritory. If they were called separately with
            // different values, the SGST or UTGST lookups in the later batches would not find the
            // row the earlier batch created.
            Command.CommandText = TaxTypeRows(IsTerritory);
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = SupplyTypeTaxTypeRows(IsTerritory);
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = MainTaxRows(IsTerritory);
            await Command.ExecuteNonQueryAsync();

            // Reached only if every batch completed. A SqlException from any ExecuteNonQueryAsync,
            // including the THROW checks inside the batches, propagates to the caller instead, so
            // the method never returns false.
            return true;
        }

        /// <summary>
        /// Builds 39 INSERTs into ONEX.STATE. Ten of them also set TYPE to 'T', and the rest leave
        /// TYPE out, so it gets whatever the column yields when omitted. CODE is written as a
        /// quoted string, so codes such as '04' keep their leading zero.
        /// </summary>
        public static string StateRows()
        {
            // Every statement ends with '; ', so the pieces join into one batch without
            // separators. A name containing an apostrophe would need it doubled inside these T-SQL
            // literals.
            return "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME, TYPE) VALUES ('Andaman and Nicobar Islands', '35', 'AN', 'T'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('Andhra Pradesh', '37', 'AD'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('Arunachal Pradesh', '12', 'AR'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('Assam', '18', 'AS'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('Bihar', '10', 'BH'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME, TYPE) VALUES ('Chandigarh', '04', 'CH', 'T'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('Chhattisgarh', '22', 'CT'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME, TYPE) VALUES ('Dadra and Nagar Haveli', '26', 'DN', 'T'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME, TYPE) VALUES ('Daman and Diu', '25', 'DD', 'T'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME, TYPE) VALUES ('Delhi', '07', 'DL', 'T'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('Goa', '30', 'GA'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('Gujarat', '24', 'GJ'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('Haryana', '06', 'HR'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('Himachal Pradesh', '02', 'HP'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('Jammu and Kashmir', '01', 'JK'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('Jharkhand', '20', 'JH'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('Karnataka', '29', 'KA'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('Kerala', '32', 'KL'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME, TYPE) VALUES ('Lakshadweep', '31', 'LD', 'T'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('Madhya Pradesh', '23', 'MP'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('Maharashtra', '27', 'MH'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('Manipur', '14', 'MN'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('Meghalaya', '17', 'ME'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('Mizoram', '15', 'MI'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('Nagaland', '13', 'NL'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('Odisha', '21', 'OR'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME, TYPE) VALUES ('Puducherry', '34', 'PY', 'T'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('Punjab', '03', 'PB'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('Rajasthan', '08', 'RJ'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('Sikkim', '11', 'SK'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('Tamil Nadu', '33', 'TN'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('Telangana', '36', 'TS'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('Tripura', '16', 'TR'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('Uttar Pradesh', '09', 'UP'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('Uttarakhand', '05', 'UT'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('West Bengal', '19', 'WB'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME, TYPE) VALUES ('Foreign Territory', '96', 'FT', 'T'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME, TYPE) VALUES ('Other Territory', '97', 'OT', 'T'); " +
                "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME, TYPE) VALUES ('OIDAR', '99', 'OI', 'T'); ";
        }

        /// <summary>
        /// Five invoice types, each with a three-letter SHORTNAME; only NAME and SHORTNAME are set.
        /// </summary>
        public static string InvoiceTypeRows()
        {
            return "INSERT INTO ONEX.INVOICETYPE (NAME, SHORTNAME) VALUES ('Tax Invoice', 'INV'); " +
                "INSERT INTO ONEX.INVOICETYPE (NAME, SHORTNAME) VALUES ('Bill of Supply', 'BIL'); " +
                "INSERT INTO ONEX.INVOICETYPE (NAME, SHORTNAME) VALUES ('Bill of Entry', 'BOE'); " +
                "INSERT INTO ONEX.INVOICETYPE (NAME, SHORTNAME) VALUES ('Delivery Challan', 'CHL'); " +
                "INSERT INTO ONEX.INVOICETYPE (NAME, SHORTNAME) VALUES ('Others', 'OTH'); ";
        }

        /// <summary>
        /// Two vehicle types with one-letter short names.
        /// </summary>
        public static string VehicleRows()
        {
            return "INSERT INTO ONEX.VEHICLETYPE (NAME, SHORTNAME) VALUES ('Regular', 'R'); " +
                "INSERT INTO ONEX.VEHICLETYPE (NAME, SHORTNAME) VALUES ('ODC', 'O'); ";
        }

        /// <summary>
        /// Twelve e-way types, set by NAME only. The slash in 'SKD/CKD' needs no escaping inside a
        /// T-SQL literal.
        /// </summary>
        public static string EWAYTypeRows()
        {
            return "INSERT INTO ONEX.EWAYTYPE (NAME) VALUES ('Supply'); " +
                "INSERT INTO ONEX.EWAYTYPE (NAME) VALUES ('Import'); " +
                "INSERT INTO ONEX.EWAYTYPE (NAME) VALUES ('Export'); " +
                "INSERT INTO ONEX.EWAYTYPE (NAME) VALUES ('Job Work'); " +
                "INSERT INTO ONEX.EWAYTYPE (NAME) VALUES ('For Own Use'); " +
                "INSERT INTO ONEX.EWAYTYPE (NAME) VALUES ('Job Work Returns'); " +
                "INSERT INTO ONEX.EWAYTYPE (NAME) VALUES ('Sales Return'); " +
                "INSERT INTO ONEX.EWAYTYPE (NAME) VALUES ('Others'); " +
                "INSERT INTO ONEX.EWAYTYPE (NAME) VALUES ('SKD/CKD'); " +
                "INSERT INTO ONEX.EWAYTYPE (NAME) VALUES ('Line Sales'); " +
                "INSERT INTO ONEX.EWAYTYPE (NAME) VALUES ('Recipient Not Known'); " +
                "INSERT INTO ONEX.EWAYTYPE (NAME) VALUES ('Exhibition or Fairs'); ";
        }

        /// <summary>
        /// Builds 55 unit rows keyed by a three-letter UNIT code. NAME is not unique here: PAR and
        /// PRS both map to 'PAIRS', so a unique constraint on UQC.NAME would make this batch fail
        /// at the PRS row.
        /// </summary>
        public static string UQCRows()
        {
            return "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('BAG','BAGS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('BAL','BALE'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('BDL','BUNDLES'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('BKL','BUCKLES'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('BOU','BILLIONS OF UNITS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('BOX','BOXES'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('BTL','BOTTLES'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('BUN','BUNCHES'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('CAN','CANS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('CBM','CUBIC METERS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('CCM','CUBIC CENTIMETERS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('CMS','CENTIMETERS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('CTN','CARTONS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('CFT','CUBIC FEET'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('DRM','DRUMS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('DOZ','DOZENS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('GGK','GREAT GROSS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('GMS','GRAMS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('GRS','GROSS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('GYD','GROSS YARDS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('HNO','HUNDRED NUMBERS/UNITS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('HKM','HUNDRED KILOMETERS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('KGS','KILOGRAMS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('KLR','KILOLITERS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('KME','KILOMETERS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('LTR','LITRES'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('MLS','MILLI LITRES'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('MLT','MILLILITRE'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('MTR','METERS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('MTS','METRIC TONNES'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('NOS','NUMBERS/UNITS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('PAC','PACKS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('PCS','PIECES'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('PAR','PAIRS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('PRS','PAIRS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('QTL','QUINTAL'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('QTS','QUINTALS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('ROL','ROLLS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('SET','SETS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('SQF','SQUARE FEET'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('SQM','SQUARE METERS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('SQY','SQUARE YARDS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('SNO','THOUSAND NUMBERS/UNITS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('TBS','TABLETS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('TUB','TUBES'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('TGM','TEN GROSS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('THD','THOUSANDS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('TNO','TEN NUMBERS/UNITS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('TON','TONNES'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('TKM','THOUSAND KILOMETERS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('TLT','THOUSAND LITRES'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('UNT','UNITS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('UGS','US GALLONS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('YDS','YARDS'); " +
                "INSERT INTO ONEX.UQC (UNIT, NAME) VALUES ('OTH','OTHERS'); ";
        }

        /// <summary>
        /// Seven reasons, stored by NAME alone. 'Sales Return' and 'Others' also appear in
        /// EWAYTYPE, but the two tables are filled independently.
        /// </summary>
        public static string NoteReasonRows()
        {
            return "INSERT INTO ONEX.NOTEREASON (NAME) VALUES ('Sales Return'); " +
                "INSERT INTO ONEX.NOTEREASON (NAME) VALUES ('Post sale discount'); " +
                "INSERT INTO ONEX.NOTEREASON (NAME) VALUES ('Deficiency in service'); " +
                "INSERT INTO ONEX.NOTEREASON (NAME) VALUES ('Correction in invoice'); " +
                "INSERT INTO ONEX.NOTEREASON (NAME) VALUES ('Change in POS'); " +
                "INSERT INTO ONEX.NOTEREASON (NAME) VALUES ('Finalization of Provisional assessment'); " +
                "INSERT INTO ONEX.NOTEREASON (NAME) VALUES ('Others'); ";
        }

        /// <summary>
        /// Builds one batch that first resolves the two group IDs and then adds four accounts:
        /// CGST, IGST and GST-Cess always, plus SGST when IsTerritory is false or UTGST when it is
        /// true. Each account goes through the same three steps. It inserts the name and captures
        /// its ID, adds an ACCOUNTINFO row with the country, then sets both group columns and a
        /// SOUNDEX code computed from the stored name. The names written here are the exact strings
        /// TaxTypeRows later searches for.
        /// </summary>
        public static string AccountRows(bool IsTerritory, string CountryId)
        {
            // NumberStyles.Integer accepts surrounding spaces and a leading sign, so ' 12 '
            // becomes '12' and '-3' stays '-3'. Null, empty or 'IN' become the unquoted word NULL,
            // which leaves ACCOUNTINFO.COUNTRY null rather than storing text. Only this
            // reformatted long, or NULL, is spliced into the SQL text.
            CountryId = long.TryParse(CountryId, NumberStyles.Integer, CultureInfo.InvariantCulture, out long Country) ? Country.ToString(CultureInfo.InvariantCulture) : "NULL";
            // @T holds the ID output by the latest insert in this batch. The value 99999 is a user
            // error number above 50000, as THROW requires, and THROW ends the batch before any
            // account is added. SET with a subquery also fails if more than one group has the same
            // name.
            string SQL = "DECLARE @T TABLE (ID INT); " +
                "DECLARE @AID INT = 0; DECLARE @GID INT = 0; DECLARE @SID INT = 0; " +
                "DECLARE @ENO INT = 99999; DECLARE @EMG VARCHAR(50) = 'Invalid account group !'; " +
                "SET @GID = (SELECT ID FROM ONEX.ACCOUNTGROUP WHERE NAME = 'Taxes and Other Levies'); IF @GID IS NULL BEGIN THROW @ENO, @EMG, 51; END; " +
                "SET @SID = (SELECT ID FROM ONEX.ACCOUNTSGROUP WHERE NAME = 'Other current liabilities'); IF @SID IS NULL BEGIN THROW @ENO, @EMG, 51; END; " +
                "INSERT INTO ONEX.ACCOUNT (NAME) OUTPUT INSERTED.ID INTO @T VALUES ('CGST'); SELECT @AID = ID FROM @T; " +
                "INSERT INTO ONEX.ACCOUNTINFO (ACCOUNT, COUNTRY) VALUES (@AID, " + CountryId + "); " +
                "UPDATE ONEX.ACCOUNT SET ACCOUNTGROUP = @GID, ACCOUNTSGROUP = @SID, SOUNDEXCODE = SOUNDEX(NAME) WHERE ACCOUNT.ID = @AID; " +
                "INSERT INTO ONEX.ACCOUNT (NAME) OUTPUT INSERTED.ID INTO @T VALUES ('IGST'); SELECT @AID = ID FROM @T; " +
                "INSERT INTO ONEX.ACCOUNTINFO (ACCOUNT, COUNTRY) VALUES (@AID, " + CountryId + "); " +
                "UPDATE ONEX.ACCOUNT SET ACCOUNTGROUP = @GID, ACCOUNTSGROUP = @SID, SOUNDEXCODE = SOUNDEX(NAME) WHERE ACCOUNT.ID = @AID; " +
                "INSERT INTO ONEX.ACCOUNT (NAME) OUTPUT INSERTED.ID INTO @T VALUES ('GST-Cess'); SELECT @AID = ID FROM @T; " +
                "INSERT INTO ONEX.ACCOUNTINFO (ACCOUNT, COUNTRY) VALUES (@AID, " + CountryId + "); " +
                "UPDATE ONEX.ACCOUNT SET ACCOUNTGROUP = @GID, ACCOUNTSGROUP = @SID, SOUNDEXCODE = SOUNDEX(NAME) WHERE ACCOUNT.ID = @AID; ";
            // Exactly one of SGST or UTGST is added, so the batch creates four accounts either
            // way.
            if (!IsTerritory)
            {
                SQL += "INSERT INTO ONEX.ACCOUNT (NAME) OUTPUT INSERTED.ID INTO @T VALUES ('SGST'); SELECT @AID = ID FROM @T; " +
                    "INSERT INTO ONEX.ACCOUNTINFO (ACCOUNT, COUNTRY) VALUES (@AID, " + CountryId + "); " +
                    "UPDATE ONEX.ACCOUNT SET ACCOUNTGROUP = @GID, ACCOUNTSGROUP = @SID, SOUNDEXCODE = SOUNDEX(NAME) WHERE ACCOUNT.ID = @AID; ";
            }
            else
            {
                SQL += "INSERT INTO ONEX.ACCOUNT (NAME) OUTPUT INSERTED.ID INTO @T VALUES ('UTGST'); SELECT @AID = ID FROM @T; " +
                    "INSERT INTO ONEX.ACCOUNTINFO (ACCOUNT, COUNTRY) VALUES (@AID, " + CountryId + "); " +
                    "UPDATE ONEX.ACCOUNT SET ACCOUNTGROUP = @GID, ACCOUNTSGROUP = @SID, SOUNDEXCODE = SOUNDEX(NAME) WHERE ACCOUNT.ID = @AID; ";
            }
            // OUTPUT INTO appends to @T, so without clearing it the IGST read would see two rows
            // and could keep the CGST ID. Adding DELETE FROM @T after each read keeps @T to one
            // row. After CGST, @T holds the CGST ID; the DELETE empties it; the IGST insert then
            // leaves only the IGST ID. The match needs the exact text 'FROM @T; ' with one
            // trailing space. The group lookups don't contain that text and are left alone.
            return SQL.Replace("FROM @T; ", "FROM @T; DELETE FROM @T; ");
        }

        /// <summary>
        /// Creates one TAXTYPE per account from AccountRows, each using the same account for
        /// INACCOUNT and OUTACCOUNT, and gives every new tax type one TAXBASE row keyed by its ID.
        /// Only the CESS type also sets the CESS and CESSTYPE columns. Lookups use SET with a
        /// subquery, so if ONEX.ACCOUNT holds more than one row with a searched name, the batch
        /// fails with a multiple-rows error instead of the THROW.
        /// </summary>
        public static string TaxTypeRows(bool IsTerritory)
        {
            // Only the CGST, IGST and GST-Cess lookups run before the first insert. The tax type
            // for the GST-Cess account is named 'CESS', and that is the name the later batches
            // search for.
            string SQL = "DECLARE @SGST INT = 0; DECLARE @CGST INT = 0; DECLARE @IGST INT = 0; DECLARE @UTGST INT = 0; DECLARE @CESS INT = 0; " +
                "DECLARE @T TABLE(ID INT); DECLARE @ID INT = 0; " +
                "DECLARE @ENO INT = 99999; DECLARE @EMG VARCHAR(50) = 'Could not find account !'; " +
                "SET @CGST = (SELECT ID FROM ONEX.ACCOUNT WHERE NAME = 'CGST'); IF @CGST IS NULL BEGIN THROW @ENO, @EMG, 51; END; " +
                "SET @IGST = (SELECT ID FROM ONEX.ACCOUNT WHERE NAME = 'IGST'); IF @IGST IS NULL BEGIN THROW @ENO, @EMG, 51; END; " +
                "SET @CESS = (SELECT ID FROM ONEX.ACCOUNT WHERE NAME = 'GST-Cess'); IF @CESS IS NULL BEGIN THROW @ENO, @EMG, 51; END; " +
                "INSERT INTO ONEX.TAXTYPE (NAME, SHORTNAME, INACCOUNT, OUTACCOUNT) OUTPUT INSERTED.ID INTO @T VALUES ('CGST', 'CGST', @CGST, @CGST); SELECT @ID = ID FROM @T; " +
                "INSERT INTO ONEX.TAXBASE (TAXTYPE) VALUES (@ID); " +
                "INSERT INTO ONEX.TAXTYPE (NAME, SHORTNAME, INACCOUNT, OUTACCOUNT) OUTPUT INSERTED.ID INTO @T VALUES ('IGST', 'IGST', @IGST, @IGST); SELECT @ID = ID FROM @T; " +
                "INSERT INTO ONEX.TAXBASE (TAXTYPE) VALUES (@ID); " +
                "INSERT INTO ONEX.TAXTYPE (NAME, SHORTNAME, CESS, CESSTYPE, INACCOUNT, OUTACCOUNT) OUTPUT INSERTED.ID INTO @T VALUES ('CESS', 'CESS', 'Y', 'D', @CESS, @CESS); SELECT @ID = ID FROM @T; " +
                "INSERT INTO ONEX.TAXBASE (TAXTYPE) VALUES (@ID); ";
            // The SGST or UTGST account is looked up only here, after the three inserts above have
            // run. A missing account therefore stops the batch after three tax types and their
            // TAXBASE rows have already been written.
            if (!IsTerritory)
            {
                SQL += "SET @SGST = (SELECT ID FROM ONEX.ACCOUNT WHERE NAME = 'SGST'); IF @SGST IS NULL BEGIN THROW @ENO, @EMG, 51; END; " +
                    "INSERT INTO ONEX.TAXTYPE (NAME, SHORTNAME, INACCOUNT, OUTACCOUNT) OUTPUT INSERTED.ID INTO @T VALUES ('SGST', 'SGST', @SGST, @SGST); SELECT @ID = ID FROM @T; " +
                    "INSERT INTO ONEX.TAXBASE (TAXTYPE) VALUES (@ID); ";
            }
            else
            {
                SQL += "SET @UTGST = (SELECT ID FROM ONEX.ACCOUNT WHERE NAME = 'UTGST'); IF @UTGST IS NULL BEGIN THROW @ENO, @EMG, 51; END; " +
                    "INSERT INTO ONEX.TAXTYPE (NAME, SHORTNAME, INACCOUNT, OUTACCOUNT) OUTPUT INSERTED.ID INTO @T VALUES ('UTGST', 'UTGST', @UTGST, @UTGST); SELECT @ID = ID FROM @T; " +
                    "INSERT INTO ONEX.TAXBASE (TAXTYPE) VALUES (@ID); ";
            }
            // Same clearing step as in AccountRows: each SELECT @ID = ID FROM @T is followed by
            // DELETE FROM @T, so each TAXBASE row gets the ID of the tax type inserted just before
            // it.
            return SQL.Replace("FROM @T; ", "FROM @T; DELETE FROM @T; ");
        }

        /// <summary>
        /// Links supply types to the tax types charged on them, reading both sets of IDs by name.
        /// This class inserts no SUPPLYTYPE rows, so INTERSTATE, INTRASTATE, SEZ and EXPORT must
        /// already exist. Every lookup runs before the first insert, so a missing name stops the
        /// batch before any link is written.
        /// </summary>
        public static string SupplyTypeTaxTypeRows(bool IsTerritory)
        {
            // @EMG is reset before the tax type lookups, so the THROW message says which kind of
            // row was missing; the error number is the same for both.
            string SQL = "DECLARE @INTER INT = 0; DECLARE @INTRA INT = 0; DECLARE @SEZ INT = 0; DECLARE @EXPORT INT = 0; DECLARE @SGST INT = 0; DECLARE @CGST INT = 0; DECLARE @IGST INT = 0; DECLARE @UTGST INT = 0; DECLARE @CESS INT = 0; " +
                "DECLARE @ENO INT = 99999; DECLARE @EMG VARCHAR(50) = 'Could not find Supply Type !'; " +
                "SET @INTER = (SELECT ID FROM ONEX.SUPPLYTYPE WHERE NAME = 'INTERSTATE'); IF @INTER IS NULL BEGIN THROW @ENO, @EMG, 51; END; " +
                "SET @INTRA = (SELECT ID FROM ONEX.SUPPLYTYPE WHERE NAME = 'INTRASTATE'); IF @INTRA IS NULL BEGIN THROW @ENO, @EMG, 51; END; " +
                "SET @SEZ = (SELECT ID FROM ONEX.SUPPLYTYPE WHERE NAME = 'SEZ'); IF @SEZ IS NULL BEGIN THROW @ENO, @EMG, 51; END; " +
                "SET @EXPORT = (SELECT ID FROM ONEX.SUPPLYTYPE WHERE NAME = 'EXPORT'); IF @EXPORT IS NULL BEGIN THROW @ENO, @EMG, 51; END; " +
                "SET @EMG = 'Could not find Tax Type !'; SET @CGST = (SELECT ID FROM ONEX.TAXTYPE WHERE NAME = 'CGST'); IF @CGST IS NULL BEGIN THROW @ENO, @EMG, 51; END; " +
                "SET @IGST = (SELECT ID FROM ONEX.TAXTYPE WHERE NAME = 'IGST'); IF @IGST IS NULL BEGIN THROW @ENO, @EMG, 51; END; " +
                "SET @CESS = (SELECT ID FROM ONEX.TAXTYPE WHERE NAME = 'CESS'); IF @CESS IS NULL BEGIN THROW @ENO, @EMG, 51; END; ";
            // Only this branch's tax type is fetched. The other variable stays 0, and no insert
            // below refers to it.
            if (!IsTerritory)
            {
                SQL += "SET @SGST = (SELECT ID FROM ONEX.TAXTYPE WHERE NAME = 'SGST'); IF @SGST IS NULL BEGIN THROW @ENO, @EMG, 51; END; ";
            }
            else
            {
                SQL += "SET @UTGST = (SELECT ID FROM ONEX.TAXTYPE WHERE NAME = 'UTGST'); IF @UTGST IS NULL BEGIN THROW @ENO, @EMG, 51; END; ";
            }
            // Interstate, SEZ and export supplies each get IGST plus CESS. Intrastate gets CGST
            // plus CESS here and its third tax below, giving nine links in all.
            SQL += "INSERT INTO ONEX.SUPPLYTYPETAXTYPE (SUPPLYTYPE, TAXTYPE) VALUES (@INTER, @IGST); " +
                "INSERT INTO ONEX.SUPPLYTYPETAXTYPE (SUPPLYTYPE, TAXTYPE) VALUES (@INTER, @CESS); " +
                "INSERT INTO ONEX.SUPPLYTYPETAXTYPE (SUPPLYTYPE, TAXTYPE) VALUES (@INTRA, @CGST); " +
                "INSERT INTO ONEX.SUPPLYTYPETAXTYPE (SUPPLYTYPE, TAXTYPE) VALUES (@INTRA, @CESS); " +
                "INSERT INTO ONEX.SUPPLYTYPETAXTYPE (SUPPLYTYPE, TAXTYPE) VALUES (@SEZ, @IGST); " +
                "INSERT INTO ONEX.SUPPLYTYPETAXTYPE (SUPPLYTYPE, TAXTYPE) VALUES (@SEZ, @CESS); " +
                "INSERT INTO ONEX.SUPPLYTYPETAXTYPE (SUPPLYTYPE, TAXTYPE) VALUES (@EXPORT, @IGST); " +
                "INSERT INTO ONEX.SUPPLYTYPETAXTYPE (SUPPLYTYPE, TAXTYPE) VALUES (@EXPORT, @CESS); ";
            if (!IsTerritory)
            {
                SQL += "INSERT INTO ONEX.SUPPLYTYPETAXTYPE (SUPPLYTYPE, TAXTYPE) VALUES (@INTRA, @SGST); ";
            }
            else
            {
                SQL += "INSERT INTO ONEX.SUPPLYTYPETAXTYPE (SUPPLYTYPE, TAXTYPE) VALUES (@INTRA, @UTGST); ";
            }
            // No @T or Replace is needed here, because no inserted ID is read back.
            return SQL;
        }

        /// <summary>
        /// Adds eleven combined rates, 0.00 to 28.00. Each is a MAINTAX row named by the rate
        /// written with two decimals, plus three COMPONENTTAX rows: IGST at the full rate, and CGST
        /// and SGST (or UTGST) at half each, so the two halves sum to the IGST rate. For example,
        /// 18.00 gives CGST 9.0 + SGST 9.0 = 18.0 and IGST 18.0. No component uses CESS.
        /// </summary>
        public static string MainTaxRows(bool IsTerritory)
        {
            // The batch is assembled from many conditional appends. StringBuilder's own Replace
            // does the @T clearing at the end.
            StringBuilder SQL = new StringBuilder();
            // All tax type lookups happen in this header, before any MAINTAX insert, so a missing
            // CGST, IGST, SGST or UTGST stops the batch before any rate is written.
            SQL.Append("DECLARE @T TABLE (ID INT); DECLARE @TID INT = 0; DECLARE @SGST INT = 0; DECLARE @CGST INT = 0; DECLARE @IGST INT = 0; DECLARE @UTGST INT = 0; " +
                "DECLARE @ENO INT = 99999; DECLARE @EMG VARCHAR(50) = 'Could not find Tax Type !'; " +
                "SET @CGST = (SELECT ID FROM ONEX.TAXTYPE WHERE NAME = 'CGST'); IF @CGST IS NULL BEGIN THROW @ENO, @EMG, 51; END; " +
                "SET @IGST = (SELECT ID FROM ONEX.TAXTYPE WHERE NAME = 'IGST'); IF @IGST IS NULL BEGIN THROW @ENO, @EMG, 51; END; ");
            if (!IsTerritory)
            {
                SQL.Append("SET @SGST = (SELECT ID FROM ONEX.TAXTYPE WHERE NAME = 'SGST'); IF @SGST IS NULL BEGIN THROW @ENO, @EMG, 51; END; ");
            }
            else
            {
                SQL.Append("SET @UTGST = (SELECT ID FROM ONEX.TAXTYPE WHERE NAME = 'UTGST'); IF @UTGST IS NULL BEGIN THROW @ENO, @EMG, 51; END; ");
            }
            // The 0.00 rate still gets all three component rows, each at 0.0, so every MAINTAX row
            // has the same set of components.
            SQL.Append("INSERT INTO ONEX.MAINTAX (NAME, RATE) OUTPUT INSERTED.ID INTO @T VALUES ('0.00', 0.0); SELECT @TID = ID FROM @T; " +
                "INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@CGST, @TID, 0.0); " +
                "INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@IGST, @TID, 0.0); ");
            if (!IsTerritory)
            {
                SQL.Append("INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@SGST, @TID, 0.0); ");
            }
            else
            {
                SQL.Append("INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@UTGST, @TID, 0.0); ");
            }
            // For 0.10: IGST gets 0.10, CGST 0.05, and the SGST or UTGST row below gets 0.05.
            SQL.Append("INSERT INTO ONEX.MAINTAX (NAME, RATE) OUTPUT INSERTED.ID INTO @T VALUES ('0.10', 0.10); SELECT @TID = ID FROM @T; " +
                "INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@CGST, @TID, 0.05); " +
                "INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@IGST, @TID, 0.10); ");
            if (!IsTerritory)
            {
                SQL.Append("INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@SGST, @TID, 0.05); ");
            }
            else
            {
                SQL.Append("INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@UTGST, @TID, 0.05); ");
            }
            // 0.25 splits into 0.125 + 0.125, the only halves here with three decimal places. If
            // COMPONENTTAX.RATE keeps fewer decimals, they would round and no longer sum to 0.25.
            SQL.Append("INSERT INTO ONEX.MAINTAX (NAME, RATE) OUTPUT INSERTED.ID INTO @T VALUES ('0.25', 0.25); SELECT @TID = ID FROM @T; " +
                "INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@CGST, @TID, 0.125); " +
                "INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@IGST, @TID, 0.25); ");
            if (!IsTerritory)
            {
                SQL.Append("INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@SGST, @TID, 0.125); ");
            }
            else
            {
                SQL.Append("INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@UTGST, @TID, 0.125); ");
            }
            // Each block repeats the same pattern. A new rate must keep the exact 'SELECT @TID =
            // ID FROM @T; ' text so the final Replace adds its DELETE.
            SQL.Append("INSERT INTO ONEX.MAINTAX (NAME, RATE) OUTPUT INSERTED.ID INTO @T VALUES ('1.00', 1.0); SELECT @TID = ID FROM @T; " +
                "INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@CGST, @TID, 0.5); " +
                "INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@IGST, @TID, 1.0); ");
            if (!IsTerritory)
            {
                SQL.Append("INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@SGST, @TID, 0.5); ");
            }
            else
            {
                SQL.Append("INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@UTGST, @TID, 0.5); ");
            }
            // 1.50 splits as 0.75 + 0.75.
            SQL.Append("INSERT INTO ONEX.MAINTAX (NAME, RATE) OUTPUT INSERTED.ID INTO @T VALUES ('1.50', 1.5); SELECT @TID = ID FROM @T; " +
                "INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@CGST, @TID, 0.75); " +
                "INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@IGST, @TID, 1.5); ");
            if (!IsTerritory)
            {
                SQL.Append("INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@SGST, @TID, 0.75); ");
            }
            else
            {
                SQL.Append("INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@UTGST, @TID, 0.75); ");
            }
            // 3.00 splits as 1.5 + 1.5.
            SQL.Append("INSERT INTO ONEX.MAINTAX (NAME, RATE) OUTPUT INSERTED.ID INTO @T VALUES ('3.00', 3.0); SELECT @TID = ID FROM @T; " +
                "INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@CGST, @TID, 1.5); " +
                "INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@IGST, @TID, 3.0); ");
            if (!IsTerritory)
            {
                SQL.Append("INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@SGST, @TID, 1.5); ");
            }
            else
            {
                SQL.Append("INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@UTGST, @TID, 1.5); ");
            }
            // 5.00 splits as 2.5 + 2.5.
            SQL.Append("INSERT INTO ONEX.MAINTAX (NAME, RATE) OUTPUT INSERTED.ID INTO @T VALUES ('5.00', 5.0); SELECT @TID = ID FROM @T; " +
                "INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@CGST, @TID, 2.5); " +
                "INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@IGST, @TID, 5.0); ");
            if (!IsTerritory)
            {
                SQL.Append("INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@SGST, @TID, 2.5); ");
            }
            else
            {
                SQL.Append("INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@UTGST, @TID, 2.5); ");
            }
            // 7.50 splits as 3.75 + 3.75, which still needs only two decimals.
            SQL.Append("INSERT INTO ONEX.MAINTAX (NAME, RATE) OUTPUT INSERTED.ID INTO @T VALUES ('7.50', 7.5); SELECT @TID = ID FROM @T; " +
                "INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@CGST, @TID, 3.75); " +
                "INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@IGST, @TID, 7.5); ");
            if (!IsTerritory)
            {
                SQL.Append("INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@SGST, @TID, 3.75); ");
            }
            else
            {
                SQL.Append("INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@UTGST, @TID, 3.75); ");
            }
            // 12.00 splits as 6.0 + 6.0.
            SQL.Append("INSERT INTO ONEX.MAINTAX (NAME, RATE) OUTPUT INSERTED.ID INTO @T VALUES ('12.00', 12.0); SELECT @TID = ID FROM @T; " +
                "INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@CGST, @TID, 6.0); " +
                "INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@IGST, @TID, 12.0); ");
            if (!IsTerritory)
            {
                SQL.Append("INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@SGST, @TID, 6.0); ");
            }
            else
            {
                SQL.Append("INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@UTGST, @TID, 6.0); ");
            }
            SQL.Append("INSERT INTO ONEX.MAINTAX (NAME, RATE) OUTPUT INSERTED.ID INTO @T VALUES ('18.00', 18.0); SELECT @TID = ID FROM @T; " +
                "INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@CGST, @TID, 9.0); " +
                "INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@IGST, @TID, 18.0); ");
            if (!IsTerritory)
            {
                SQL.Append("INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@SGST, @TID, 9.0); ");
            }
            else
            {
                SQL.Append("INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@UTGST, @TID, 9.0); ");
            }
            // 28.00, the highest rate added, splits as 14.0 + 14.0.
            SQL.Append("INSERT INTO ONEX.MAINTAX (NAME, RATE) OUTPUT INSERTED.ID INTO @T VALUES ('28.00', 28.0); SELECT @TID = ID FROM @T; " +
                "INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@CGST, @TID, 14.0); " +
                "INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@IGST, @TID, 28.0); ");
            if (!IsTerritory)
            {
                SQL.Append("INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@SGST, @TID, 14.0); ");
            }
            else
            {
                SQL.Append("INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) VALUES (@UTGST, @TID, 14.0); ");
            }
            // The Replace runs on the whole builder and adds DELETE FROM @T after each of the
            // eleven SELECT @TID reads, so @T never holds more than one ID when it is read. The
            // TAXTYPE lookups in the header don't contain the matched text. ToString then gives
            // the finished batch.
            return SQL.Replace("FROM @T; ", "FROM @T; DELETE FROM @T; ").ToString();
        }
    }
}
