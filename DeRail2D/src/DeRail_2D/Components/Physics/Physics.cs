/*
 * Static physics helpers with shared tunable constants: gravity and friction for movement, and
 * standard-atmosphere constants for temperature, pressure and density that vary with the Y
 * coordinate of a position.
 */
using System;
using Microsoft.Xna.Framework;

namespace DeRail_2D.Components.Physics
{
    public class Physics
    {
        #region Variables
        public static float gravity = 30f;
        public static float sealevelTemperature = 288.15f; //Kelvin
        public static float sealevelAirPressure = 101325; //Pascal
        public static float temperatureLapseRate = -0.0065f; //DegreesCelsius/Meter
        public static float universalGasConstant = 8.31447f; //J/(mol*K)
        public static float molarMassOfDryAir = 0.0289644f; //kg/mol
        public static float friction = 0.5f;
        #endregion Variables
        #region Functions
        public static Vector3 GravityForce(float mass)
        {
            // Vector3.Down is (0,-1,0), so a mass of 2 gives (0,-60,0); the 2D version below uses
            // +Y instead, giving (0,60) for the same mass.
            Vector3 forces = Vector3.Down*gravity;
            forces *= mass;
            return forces;
        }
        public static Vector2 GravityForce2D(float mass)
        {
            Vector2 forces = new Vector2(0, gravity);
            forces *= mass;
            return forces;
        }
        public static float AirTemp(Vector3 position)
        {
            float temp = sealevelTemperature;
            // Linear lapse: at Y = 1000 the result is 288.15 - 6.5 = 281.65 K.
            temp += temperatureLapseRate * position.Y;
            return temp;
        }
        public static float AirPressure(Vector3 position)
        {
            // Barometric formula for a constant lapse rate, using the gravity field above; at Y =
            // 0 the base is 1 and the result is exactly sealevelAirPressure.
            return sealevelAirPressure * (float)Math.Pow(
                (1 + (temperatureLapseRate * position.Y) / sealevelTemperature),
                ( gravity * molarMassOfDryAir) / ( -universalGasConstant * temperatureLapseRate) );

        }
        public static float AirDensity(Vector3 position)
        {
            float density;
            // Ideal gas density P*M/(R*T), about 1.225 at Y = 0 before the division by 515.3788.
            density = Physics.AirPressure(position) * molarMassOfDryAir /
                (universalGasConstant * Physics.AirTemp(position));
            return density/515.3788f;
        }
        public static Vector3 CalcAcceleration(Vector3 forces, float mass)
        {
            // A mass of zero gives infinite or NaN components.
            return forces / mass;
        }
        public static Vector2 CalcAcceleration(Vector2 forces, float mass)
        {
            return forces / mass;
        }
        public static Vector2 CalcVelocity(Vector2 velocity, Vector2 acceleration)
        {
            // No time step is applied, so acceleration must already be the change per call.
            return velocity + acceleration; 
        }
        public static Vector3 CalcVelocity(Vector3 velocity, Vector3 acceleration, float mass, float t)
        {
            return velocity + acceleration*t;
        }
        #endregion
    }
}
