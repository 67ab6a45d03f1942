#!/usr/bin/env bash
# Starts the stand-ins: builds the modem-line shim, starts MariaDB (in place of SQL Server) and
# loads the SW_TESTING schema, and puts one robot stand-in behind each of two socat pty pairs.
set -e
here=$(cd "$(dirname "$0")" && pwd)
dir=/tmp/robot
mkdir -p $dir
gcc -shared -fPIC -o $dir/modem_lines.so "$here/modem_lines.c" -ldl

mysqladmin ping >/dev/null 2>&1 || service mariadb start >/dev/null
mysql < "$here/../src/SW_TESTING.sql"

# robot type number (RobotType), serial numbers
start_robot()
{
    pkill -f "robot.py $dir/$1_robot" || true
    pkill -f "link=$dir/$1 pty" || true
    rm -f $dir/$1 $dir/$1_robot
    socat pty,raw,echo=0,link=$dir/$1 pty,raw,echo=0,link=$dir/$1_robot &
    while [ ! -e $dir/$1_robot ]; do sleep 0.1; done
    python3 "$here/robot/robot.py" $dir/$1_robot $2 $3 $4 > $dir/$1.log 2>&1 &
    echo "robot stand-in (RobotType $2) behind port $dir/$1, requests logged in $dir/$1.log"
}
start_robot rs 1 RS-0001 MB-1001
start_robot rx 3 RX-0003 MB-1003
echo "open the ports with LD_PRELOAD=$dir/modem_lines.so"
