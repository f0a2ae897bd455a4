/*
 * Saves a distance for a location and PIN through the ONEX.ADDDISTANCE procedure and reads it back
 * from ONEX.PINDIS, opening a new connection for each call. Both methods show any error to the
 * user instead of throwing, and both close the connection in finally.
 */
using System;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public static class PINDistance
    {
        public static bool SaveDistance(int Location, string PIN, decimal Distance)
        {
            bool Result = false;
            SqlConnection? CN = null;

            try
            {
                // An empty PIN or a distance of zero or less goes through the same error path and
                // returns false without opening a connection.
                if (string.IsNullOrEmpty(PIN) || Distance <= 0)
                    throw new DorlenoException("Invalid PIN or Distance !");

                CN = ConnectionString.GetConnection();

                SqlCommand CM = new SqlCommand("EXEC ONEX.ADDDISTANCE @OPERATOR, @SESSION, @LOCATION, @PIN, @DISTANCE; ", CN);
                CM.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                CM.Parameters.AddWithValue("@SESSION", Settings.Session);
                CM.Parameters.AddWithValue("@LOCATION", Location);
                CM.Parameters.AddWithValue("@PIN", PIN);
                CM.Parameters.AddWithValue("@DISTANCE", Distance);
                CM.ExecuteNonQuery();
                Result = true;
            }
            catch (Exception N)
            {
                Result = false;
                ExceptionMessage.ShowError(N, "Error");
            }
            finally
            {
                // CN is still null here when validation failed, so CloseConnection is called with
                // null in that case.
                ConnectionString.CloseConnection(CN);
            }

            return Result;
        }

        public static decimal GetDistance(int Location, string PIN)
        {
            decimal Result = 0;
            SqlConnection? CN = null;

            try
            {
                if (string.IsNullOrEmpty(PIN))
                    throw new DorlenoException("Invalid PIN !");

                CN = ConnectionString.GetConnection();

                SqlCommand CM = new SqlCommand("SELECT DISTANCE FROM ONEX.PINDIS WHERE LOCATION = @LOCATION AND PIN = @PIN; ", CN);
                CM.Parameters.AddWithValue("@LOCATION", Location);
                CM.Parameters.AddWithValue("@PIN", PIN.Trim());
                // ExecuteScalar gives null when no row matches, leaving the result at 0. An empty
                // PIN or an error also returns 0, so callers cannot tell a missing distance from a
                // failure. The lookup trims the PIN before matching.
                object? Val = CM.ExecuteScalar();
                if (Val != null)
                    Result = (decimal)Val;

            }
            catch (Exception N)
            {
                ExceptionMessage.ShowError(N, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(CN);
            }

            return Result;
        }

    }
}
