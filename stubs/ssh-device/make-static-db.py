#!/usr/bin/env python3
# Stand-in for the GARRALIA2xx device's SSH side, for runs and tests only (MelviVik):
# writes the device database /home/static.db as 001_DraroLia/src/source/DraroLia/DraroLia.cs
# reads it: table tbl_pc_information with column pc_sqlite_version, and one empty
# tbl_tran_measur_% table (so ContainsMeasurements() is false).
# Usage: make-static-db.py OUTPUT_PATH [PC_SQLITE_VERSION]   (version defaults to 7)
import os
import sqlite3
import sys

path = sys.argv[1]
version = int(sys.argv[2]) if len(sys.argv) > 2 else 7
if os.path.exists(path):
    # emptied in place (same inode), so it may be rewritten while the device runs
    with open(path, "r+b") as f:
        f.truncate(0)
con = sqlite3.connect(path)
con.executescript("""
CREATE TABLE tbl_pc_information (
    pc_information_id INTEGER PRIMARY KEY,
    pc_sqlite_version INTEGER NOT NULL
);
CREATE TABLE tbl_tran_measur_0001 (
    measurement_id INTEGER PRIMARY KEY,
    measured_at TEXT,
    value REAL
);
""")
con.execute("INSERT INTO tbl_pc_information (pc_information_id, pc_sqlite_version) VALUES (1, ?)", (version,))
con.commit()
con.close()
