/*
 * Decodes an accelerometer scaling reply into X, Y and Z values and stores them in the profile
 * through the DAO.
 */
using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Data.Interfaces;
using NeuroNodeController.Data.Models;

namespace NeuroNodeController.Bluetooth.Handlers
{
    public class AccelScalingHandler : NotificationHandler<AccelScaling>, INotificationHandler
    {
        public INeuroNodeProfileDao NeuroNodeProfileDao { get; set; }

        public AccelScalingHandler() : base(Command.READ_ACCEL_SCALING)
        {

        }

        public override void Handle(AccelScaling scaling)
        {
            NeuroNodeProfileDao.UpdateScaling(scaling.X, scaling.Y, scaling.Z);
        }

        /// <summary>
        /// Takes the first three bytes unchanged as X, Y and Z, so the reply needs at least three
        /// bytes.
        /// </summary>
        public override AccelScaling Parse()
        {
            return new AccelScaling()
            {
                X = this.Bytes[0],
                Y = this.Bytes[1],
                Z = this.Bytes[2]
            };
        }
    }
}
