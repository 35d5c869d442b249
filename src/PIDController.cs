/*
 * A PID controller that turns a measured input into a bounded correction: each Update takes the
 * distance from the setpoint, adds it up over time and compares it with the previous call, then
 * weighs the three terms and clamps the sum to the output range. State carries over between calls,
 * so it is meant to be called once per step with that step's dt.
 */
using System;

namespace ShipNavigator
{
    /// <summary>
    /// Simple PID Controller
    /// </summary>
    public class PIDController
    {
        private double error;
        private double integral;
        private double derivative;

        private double Kp;
        private double Ki;
        private double Kd;

        /// <summary>
        /// Error from the previous Update; it starts at 0, so the first call's derivative is the
        /// whole error divided by dt.
        /// </summary>
        private double lastError;

        private float setpoint;
        private float outputMin;

        private float outputMax;

        /// <summary>
        /// When set, Update negates the already clamped output, e.g. a clamped 1 is returned as -1.
        /// </summary>
        private bool isInvertedOutput;

        public float SetPoint
        {
            get => setpoint;
            set => setpoint = value;
        }

        public float OutputMin
        {
            get => outputMin;
            set => outputMin = value;
        }

        public float OutputMax
        {
            get => outputMax;
            set => outputMax = value;
        }

        public bool IsInvertedOutput
        {
            get => isInvertedOutput;
            set => isInvertedOutput = value;
        }

        public PIDController(double Kp, double Ki, double Kd, float setPoint, float outMin, float outMax, bool invertedOutput = false)
        {
            this.Kp = Kp;
            this.Ki = Ki;
            this.Kd = Kd;

            setpoint = setPoint;
            outputMin = outMin;
            outputMax = outMax;
            isInvertedOutput = invertedOutput;
        }

        public float Update(double input, double dt)
        {
            // Calculate error, integral, and derivative
            error = setpoint - input;
            integral += error * dt;
            integral = Math.Min(Math.Max(integral, outputMin), outputMax); // Clamp integral between min and max to reduce windup

            derivative = (error - lastError) / dt;
            lastError = error;

            // Example with gains 10, 0.01, 0.9, range -1..1 and dt 0.02 on a first call: error
            // -0.5, integral -0.01 and derivative -25 give -5 - 0.0001 - 22.5, about -27.5, which
            // is clamped to -1.
            double output = (Kp * error) + (Ki * integral) + (Kd * derivative);

            // Convert output to range outMin to outMax
            output = Math.Min(Math.Max(output, outputMin), outputMax);

            return isInvertedOutput ? -(float)output : (float)output;
        }

        public void SetFactors(double Kp, double Ki, double Kd)
        {
            this.Kp = Kp;
            this.Ki = Ki;
            this.Kd = Kd;
        }
    }
}
